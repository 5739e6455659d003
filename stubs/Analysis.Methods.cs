// Stand-in for the host program's analysis library: analysis suites, their selection and the analysis plug-ins.
using System;
using System.Collections.Generic;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.Analysis.Methods
{
    public interface IAnalysisSuite
    {
    }

    public class AnalysisSuite : IAnalysisSuite
    {
        public AnalysisSuite()
        {
            Setup = new SuiteSetup();
        }

        public Guid StoreKey { get; private set; }

        public SuiteSetup Setup { get; private set; }

        public void SetStoreKey(Guid key)
        {
            StoreKey = key;
        }

        public class SuiteSetup
        {
            public SuiteSetup()
            {
                Vector = new VectorSetup();
            }

            public string Title { get; set; }

            public string DeviceID { get; set; }

            public DateTime RecordTime { get; set; }

            public int IterationCount { get; set; }

            public VectorSetup Vector { get; private set; }
        }

        public class VectorSetup
        {
            public VectorSetup()
            {
                Graph = new GraphSetup();
            }

            public GraphSetup Graph { get; private set; }
        }

        public class GraphSetup
        {
            public string Name { get; set; }
        }
    }

    public class AnalysisSuiteSet
    {
        internal readonly List<AnalysisSuite> Suites = new List<AnalysisSuite>();

        public AnalysisSuiteSet()
        {
        }

        public AnalysisSuiteSet(AnalysisSuite suite)
        {
            Suites.Add(suite);
        }
    }

    public enum AnalysisSelectionMode
    {
        Automatic,
        Manual
    }

    public class AnalysisSuiteSelector
    {
        private readonly AnalysisSuiteSet set;

        public AnalysisSuiteSelector(AnalysisSuiteSet set)
        {
            this.set = set;
        }

        public AnalysisSuiteSelector(string nameSpace, AnalysisSuiteSet set) : this(set)
        {
            NameSpace = nameSpace;
        }

        public AnalysisSelectionMode Mode { get; set; }

        public string NameSpace { get; set; }

        public AnalysisSuite Selected
        {
            get
            {
                if (set.Suites.Count == 0)
                {
                    set.Suites.Add(AnalysisSuiteManager.CreateAnalysisSuite());
                }
                return set.Suites[0];
            }
        }
    }

    public class AnalysisSuiteControl : FunctionModule, IAnalysisSuiteControl
    {
        public AnalysisSelectionMode SelectionMode { get; set; }
    }

    public class AnalysisSuiteManager : IAnalysisPreferenceSuite
    {
        public static AnalysisSuite CreateAnalysisSuite()
        {
            return new AnalysisSuite();
        }

        public static void Terminate()
        {
        }

        public static void Reset()
        {
        }

        public static void Sync()
        {
        }
    }

    public class AutoAnalysisPluginProvider : PluginProvider
    {
    }

    public class DataSetupPluginProvider : PluginProvider
    {
    }

    public class OperationControlPluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.Analysis.Methods.ServiceInterface
{
    public interface IAnalysisSuiteControl
    {
    }

    public interface IAnalysisPreferenceSuite
    {
    }
}
