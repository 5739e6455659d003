// Stand-in for the host program's classic (primitive) test library: setups, providers, catalogs and plug-in groups per analyzer family.
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    public class PrimitiveTestSetup : TestSetup, IPrimitiveTestSetup
    {
        public PrimitiveTestSetup()
        {
            Parameters["Unit"] = "SMU1";
            Parameters["ImRange"] = Instrumentation.Models.Spa.Intrinsics.SmuRanging.IBoundary.I1pA.ToString();
            Parameters["VmRange"] = Instrumentation.Models.Spa.Intrinsics.SmuRanging.VBoundary.V500mV.ToString();
        }

        public void Preset()
        {
        }

        public void DefineChannels()
        {
        }

        // Labels each resource of the analyzer with the name of the parameter that uses it.
        public ResourceLabelTable CreateResourceLabels()
        {
            var labels = new ResourceLabelTable();
            foreach (ResourceDescriptor resource in Instrumentation.Models.Spa.Primitives.GlobalContext.Context.GetResourceDescriptors())
            {
                foreach (var p in Parameters)
                {
                    if (p.Value == resource.Name)
                    {
                        labels[resource] = p.Key;
                    }
                }
            }
            return labels;
        }
    }

    public class IvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class MultiChannelIvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvListSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvtSamplingTestSetup : PrimitiveTestSetup
    {
    }

    public class CvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class SpguControlTestSetup : PrimitiveTestSetup
    {
    }

    public class MatrixTestSetup : PrimitiveTestSetup
    {
    }

    public class VersatileTestSetup : PrimitiveTestSetup
    {
    }

    public class PrimitiveTestProvider : IPrimitiveTestDescriptor
    {
        internal readonly Type SetupType;

        protected PrimitiveTestProvider(Type setupType)
        {
            SetupType = setupType;
        }

        public string Name
        {
            get { return SetupType.Name.Replace("TestSetup", ""); }
        }

        public PrimitiveTestSetup CreateSetup()
        {
            return (PrimitiveTestSetup)Activator.CreateInstance(SetupType);
        }
    }

    public class IvSweepTestProvider : PrimitiveTestProvider
    {
        public IvSweepTestProvider() : base(typeof(IvSweepTestSetup))
        {
        }
    }

    public class MultiChannelIvSweepTestProvider : PrimitiveTestProvider
    {
        public MultiChannelIvSweepTestProvider() : base(typeof(MultiChannelIvSweepTestSetup))
        {
        }
    }

    public class IvListSweepTestProvider : PrimitiveTestProvider
    {
        public IvListSweepTestProvider() : base(typeof(IvListSweepTestSetup))
        {
        }
    }

    public class IvtSamplingTestProvider : PrimitiveTestProvider
    {
        public IvtSamplingTestProvider() : base(typeof(IvtSamplingTestSetup))
        {
        }
    }

    public class CvSweepTestProvider : PrimitiveTestProvider
    {
        public CvSweepTestProvider() : base(typeof(CvSweepTestSetup))
        {
        }
    }

    public class SpguControlTestProvider : PrimitiveTestProvider
    {
        public SpguControlTestProvider() : base(typeof(SpguControlTestSetup))
        {
        }
    }

    public class MatrixTestProvider : PrimitiveTestProvider
    {
        public MatrixTestProvider() : base(typeof(MatrixTestSetup))
        {
        }
    }

    public class VersatileTestProvider : PrimitiveTestProvider
    {
        public VersatileTestProvider() : base(typeof(VersatileTestSetup))
        {
        }
    }

    public class PrimitiveTestCatalog : IPrimitiveTestCatalog
    {
        private readonly PrimitiveTestProvider[] natives;
        private readonly PrimitiveTestProvider[] importables;

        public PrimitiveTestCatalog(PrimitiveTestProvider[] natives, PrimitiveTestProvider[] importables)
        {
            this.natives = natives;
            this.importables = importables;
        }

        public int Count
        {
            get { return natives.Length; }
        }

        public PrimitiveTestProvider this[int index]
        {
            get { return natives[index]; }
        }

        public int IndexOf(IPrimitiveTestDescriptor descriptor)
        {
            return Array.FindIndex(natives, p => descriptor != null && p.GetType() == descriptor.GetType());
        }

        public PrimitiveTestSetup ImportSetup(Transport.TestSetup setup)
        {
            PrimitiveTestProvider provider = Array.Find(importables, p => p.SetupType.Name == SetupKind.Of(setup.SetupType ?? ""));
            if (provider == null)
            {
                return null;
            }
            PrimitiveTestSetup imported = provider.CreateSetup();
            imported.Import(setup);
            return imported;
        }
    }

    public class PrimitiveTestPluginProviderGroup : IProgramComponentProviderGroup
    {
        private readonly string name;
        private readonly List<PluginSocketProvider> providers;

        public PrimitiveTestPluginProviderGroup(string name, PluginSocketProvider[] natives, PluginSocketProvider[] importables)
        {
            this.name = name;
            providers = new List<PluginSocketProvider>(natives);
            providers.AddRange(importables);
            providers.ForEach(p => p.KeywordPrefix = name);
        }

        public string Name
        {
            get { return name; }
        }

        public bool HasProgramComponentProvider(IProgramComponent component)
        {
            return providers.Exists(p => p.IsProgramComponentProvider(component));
        }

        public bool HasProgramComponentProvider(string providerKeyword)
        {
            return GetProgramComponentProvider(providerKeyword) != null;
        }

        public IProgramComponentProvider GetProgramComponentProvider(string providerKeyword)
        {
            return providers.Find(p => p.Keyword == providerKeyword);
        }
    }

    public class IvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class MultiChannelIvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvListSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvtSamplingTestSetupPluginProvider : PluginProvider
    {
    }

    public class CvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class SpguControlTestSetupPluginProvider : PluginProvider
    {
    }

    public class MatrixTestSetupPluginProvider : PluginProvider
    {
    }

    public class VersatileTestSetupPluginProvider : PluginProvider
    {
    }

    public class MatrixPresetFixture
    {
        private QueryResourceLabelsDelegate query;

        public delegate ResourceLabelTable QueryResourceLabelsDelegate();

        public void SetQueryResourceLabelsDelegate(QueryResourceLabelsDelegate query)
        {
            this.query = query;
        }

        public ResourceLabelTable QueryResourceLabels()
        {
            return query == null ? null : query();
        }
    }

    public class MatrixManipulation : IMatrixManipulation, IDisposable
    {
        private Action<TestSetup> store;
        private Action<TestSetup> assertUniqueness;

        public MatrixManipulation()
        {
            Fixture = new MatrixPresetFixture();
        }

        public MatrixPresetFixture Fixture { get; private set; }

        public void SetStoreTestSetupMethod(Action<TestSetup> method)
        {
            store = method;
        }

        public void SetAssertUniquenessMethod(Action<TestSetup> method)
        {
            assertUniqueness = method;
        }

        public void StoreTestSetup(TestSetup setup)
        {
            if (store != null)
            {
                store(setup);
            }
        }

        public void AssertUniqueness(TestSetup setup)
        {
            if (assertUniqueness != null)
            {
                assertUniqueness(setup);
            }
        }

        public void Dispose()
        {
            store = null;
            assertUniqueness = null;
        }
    }

    public static class MatrixFunctionProvider
    {
        public static Function[] CreateMatrixFunctionSet(Instrumentation.Models.Spa.Primitives.Matrix matrix)
        {
            return new Function[0];
        }
    }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface
{
    public interface IPrimitiveTestCatalog
    {
    }

    public interface IPrimitiveTestSetup
    {
    }

    public interface IPrimitiveTestDescriptor
    {
    }

    public interface IMatrixManipulation
    {
    }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC
{
    public class IvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvtSamplingTestSetup : PrimitiveTestSetup
    {
    }

    public class IvSweepTestProvider : PrimitiveTestProvider
    {
        public IvSweepTestProvider() : base(typeof(IvSweepTestSetup))
        {
        }
    }

    public class IvtSamplingTestProvider : PrimitiveTestProvider
    {
        public IvtSamplingTestProvider() : base(typeof(IvtSamplingTestSetup))
        {
        }
    }

    public class IvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvtSamplingTestSetupPluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A
{
    public class IvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class MultiChannelIvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvListSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvtSamplingTestSetup : PrimitiveTestSetup
    {
    }

    public class IvSweepTestProvider : PrimitiveTestProvider
    {
        public IvSweepTestProvider() : base(typeof(IvSweepTestSetup))
        {
        }
    }

    public class MultiChannelIvSweepTestProvider : PrimitiveTestProvider
    {
        public MultiChannelIvSweepTestProvider() : base(typeof(MultiChannelIvSweepTestSetup))
        {
        }
    }

    public class IvListSweepTestProvider : PrimitiveTestProvider
    {
        public IvListSweepTestProvider() : base(typeof(IvListSweepTestSetup))
        {
        }
    }

    public class IvtSamplingTestProvider : PrimitiveTestProvider
    {
        public IvtSamplingTestProvider() : base(typeof(IvtSamplingTestSetup))
        {
        }
    }

    public class IvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class MultiChannelIvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvListSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvtSamplingTestSetupPluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B
{
    public class IvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class MultiChannelIvSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvListSweepTestSetup : PrimitiveTestSetup
    {
    }

    public class IvSweepTestProvider : PrimitiveTestProvider
    {
        public IvSweepTestProvider() : base(typeof(IvSweepTestSetup))
        {
        }
    }

    public class MultiChannelIvSweepTestProvider : PrimitiveTestProvider
    {
        public MultiChannelIvSweepTestProvider() : base(typeof(MultiChannelIvSweepTestSetup))
        {
        }
    }

    public class IvListSweepTestProvider : PrimitiveTestProvider
    {
        public IvListSweepTestProvider() : base(typeof(IvListSweepTestSetup))
        {
        }
    }

    public class IvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class MultiChannelIvSweepTestSetupPluginProvider : PluginProvider
    {
    }

    public class IvListSweepTestSetupPluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.Test.Methods.PrimitiveTest.AgB1500
{
    public class IvSweepTestSetup : PrimitiveTestSetup
    {
    }
}
