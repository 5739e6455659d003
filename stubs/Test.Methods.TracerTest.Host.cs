// Stand-in for the host program's tracer test library: tracer setups, catalogs, setup templates and graph traits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest
{
    public class TraceTracker : List<AnalysisSuite>
    {
        public void RemoveAll()
        {
            Clear();
        }
    }

    public class TraceTracking
    {
        public TraceTracking()
        {
            Tracker = new TraceTracker();
        }

        public TraceTracker Tracker { get; private set; }
    }

    public class TracerTestSetup : TestSetup, ITracerTestSetup
    {
        private TraceTracking tracking = new TraceTracking();

        public TracerTestSetup() : this(null)
        {
        }

        public TracerTestSetup(ITracerTestOptions options)
        {
            Options = options;
            Parameters["Unit"] = "SMU1";
            Parameters["ImRange"] = Instrumentation.Models.Spa.Intrinsics.SmuRanging.IBoundary.I1pA.ToString();
            Parameters["VmRange"] = Instrumentation.Models.Spa.Intrinsics.SmuRanging.VBoundary.V500mV.ToString();
        }

        public ITracerTestOptions Options { get; private set; }

        public AnalysisSuite QueryTrackedTrace()
        {
            return LastAnalysis;
        }

        public TraceTracking GetTracking()
        {
            return tracking;
        }

        public TracerTestSetup SetTracking(TraceTracking tracking)
        {
            this.tracking = tracking ?? this.tracking;
            return this;
        }

        public bool WaitForCompletion()
        {
            return Run();
        }

        internal override void Track(AnalysisSuite suite)
        {
            tracking.Tracker.Add(suite);
        }
    }

    public class IvTracerTestSetup : TracerTestSetup
    {
        public IvTracerTestSetup()
        {
        }

        public IvTracerTestSetup(ITracerTestOptions options) : base(options)
        {
        }
    }

    public class TracerTestProvider
    {
        private readonly Type setupType;

        protected TracerTestProvider(Type setupType)
        {
            this.setupType = setupType;
        }

        public TracerTestSetup CreateSetup()
        {
            return (TracerTestSetup)Activator.CreateInstance(setupType);
        }

        internal string Kind
        {
            get { return setupType.Name; }
        }
    }

    public class IvTracerTestProvider : TracerTestProvider
    {
        public IvTracerTestProvider() : base(typeof(IvTracerTestSetup))
        {
        }
    }

    public class TracerTestCatalog
    {
        private readonly TracerTestProvider[] providers;

        public TracerTestCatalog(TracerTestProvider[] providers)
        {
            this.providers = providers;
        }

        public TracerTestSetup ImportSetup(Transport.TestSetup setup)
        {
            TracerTestProvider provider = Array.Find(providers, p => p.Kind == SetupKind.Of(setup.SetupType ?? ""));
            if (provider == null)
            {
                return null;
            }
            TracerTestSetup imported = provider.CreateSetup();
            imported.Import(setup);
            return imported;
        }
    }

    public interface ITracerTestSetupTemplateRetriever
    {
        IList<KeyValuePair<string, IList<string>>> Maps { get; }

        FileInfo GetFileInfo(KeyValuePair<string, string> key);
    }

    public class TracerTestSetupTemplateRetriever : ITracerTestSetupTemplateRetriever
    {
        private readonly string root;
        private readonly string extension;

        public TracerTestSetupTemplateRetriever(string root, string extension)
        {
            this.root = root;
            this.extension = extension;
            Maps = Directory.GetDirectories(root).OrderBy(d => d)
                .Select(d => new KeyValuePair<string, IList<string>>(Path.GetFileName(d),
                    Directory.GetFiles(d, "*" + extension).Select(Path.GetFileNameWithoutExtension).OrderBy(f => f).ToList()))
                .ToList();
        }

        public IList<KeyValuePair<string, IList<string>>> Maps { get; private set; }

        public FileInfo GetFileInfo(KeyValuePair<string, string> key)
        {
            return new FileInfo(Path.Combine(Path.Combine(root, key.Key), key.Value + extension));
        }
    }

    public class NullTracerTestSetupTemplateRetriever : ITracerTestSetupTemplateRetriever
    {
        public IList<KeyValuePair<string, IList<string>>> Maps
        {
            get { return new List<KeyValuePair<string, IList<string>>>(); }
        }

        public FileInfo GetFileInfo(KeyValuePair<string, string> key)
        {
            throw new FileNotFoundException(key.Key + "/" + key.Value);
        }
    }

    public class SerializableTraits : FunctionModule
    {
        private static SerializableTraits singleton;

        public byte[] GraphicTraits { get; set; }

        public static SerializableTraits RecallSingleton()
        {
            if (singleton == null)
            {
                try
                {
                    singleton = (SerializableTraits)CreateDefaultModuleInstance(typeof(SerializableTraits));
                }
                catch (ModuleNotFoundException)
                {
                    singleton = new SerializableTraits();
                }
            }
            return singleton;
        }
    }
}

namespace Agilent.B1500.Test.Methods.TracerTest.ServiceInterface
{
    public interface ITracerTestOptions
    {
        bool TransformToFixedRange { get; set; }

        bool AcquireAllDataAsDefault { get; set; }
    }

    public interface ITracerTestSetup
    {
    }
}

namespace Agilent.B1500.Test.Methods.TracerTest.AgB2900A
{
    public class IvTracerTestSetup : TracerTestSetup
    {
        public IvTracerTestSetup()
        {
        }

        public IvTracerTestSetup(ITracerTestOptions options) : base(options)
        {
        }
    }

    public class IvTracerTestProvider : TracerTestProvider
    {
        public IvTracerTestProvider() : base(typeof(IvTracerTestSetup))
        {
        }
    }
}

namespace Agilent.B1500.Test.Methods.TracerTest.AgE5270B
{
    public class IvTracerTestSetup : TracerTestSetup
    {
        public IvTracerTestSetup()
        {
        }

        public IvTracerTestSetup(ITracerTestOptions options) : base(options)
        {
        }
    }

    public class IvTracerTestProvider : TracerTestProvider
    {
        public IvTracerTestProvider() : base(typeof(IvTracerTestSetup))
        {
        }
    }
}

namespace Agilent.B1500.Test.Methods.TracerTest.AgB1500
{
    public class IvTracerTestSetup : TracerTestSetup
    {
    }
}
