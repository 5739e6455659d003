// Stand-in for the host program's test products library: results, records, on-hand setups and the tracer transform.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Tp = Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Products
{
    public class TestRecordingSetup : ITestRecordingSetup
    {
        public TestRecordingSetup()
        {
            Recording = true;
            Preserving = true;
        }

        public bool Recording { get; set; }

        public bool Preserving { get; set; }
    }

    public class TestResultRecorder
    {
        private TestResult piled;

        public TestResultRecord Push(TestResult result, bool securing)
        {
            var record = new TestResultRecord(result);
            if (TestResultManager.Setup.Recording)
            {
                record.Key = Guid.NewGuid();
                record.Secured = securing;
                TestResultManager.Records.Keep(record, TestResultManager.Setup.Preserving);
            }
            return record;
        }

        public void Pile(TestResult result)
        {
            piled = result;
        }
    }

    public static class TestResultManager
    {
        static TestResultManager()
        {
            Reset();
        }

        public static TestRecordingSetup Setup { get; private set; }

        public static TestRecordHeap Records { get; private set; }

        public static TestResultDepository Depository { get; private set; }

        public static TestResultRecorder Recorder { get; private set; }

        public static void Terminate()
        {
            Records = new TestRecordHeap();
        }

        public static void Reset()
        {
            Setup = new TestRecordingSetup();
            Records = new TestRecordHeap();
            Depository = new TestResultDepository();
            Recorder = new TestResultRecorder();
        }

        public static void Sync()
        {
        }
    }

    public class TestRecordHeap : ITestRecordHeap
    {
        private readonly List<TestResultRecord> records = new List<TestResultRecord>();

        public ITestRecord Find(IAnalysisSuite suite)
        {
            var record = Lookup(((AnalysisSuite)suite).StoreKey);
            return record == null ? null : record.ToTestRecord();
        }

        public TestResultRecord QueryResult(ITestRecord record)
        {
            var testRecord = record as TestRecord;
            return testRecord == null ? null : Lookup(testRecord.Key);
        }

        public void Modify(IAnalysisSuite suite, TestSetup setup)
        {
            var record = Lookup(((AnalysisSuite)suite).StoreKey);
            if (record != null)
            {
                record.Store((AnalysisSuite)suite, setup);
            }
        }

        public void Secure()
        {
            lock (records)
            {
                records.ForEach(r => r.Secured = true);
            }
        }

        internal void Keep(TestResultRecord record, bool preserving)
        {
            lock (records)
            {
                if (!preserving)
                {
                    records.RemoveAll(r => !r.Secured);
                }
                records.Add(record);
            }
        }

        private TestResultRecord Lookup(Guid key)
        {
            lock (records)
            {
                return key == Guid.Empty ? null : records.FirstOrDefault(r => r.Key == key);
            }
        }
    }

    public class TestResultDepository : ITestResultDepository
    {
    }

    public class TestResultProfile
    {
        public TestResultProfile(string extraInfo, DateTime recordTime, int iteration, Guid runLinkage)
        {
            ExtraInfo = extraInfo;
            RecordTime = recordTime;
            Iteration = iteration;
            RunLinkage = runLinkage;
        }

        internal string ExtraInfo { get; private set; }

        internal DateTime RecordTime { get; private set; }

        internal int Iteration { get; private set; }

        internal Guid RunLinkage { get; private set; }

        public string Remarks { get; set; }
    }

    public class TestResult
    {
        public TestResult(TestSetup setup, DataSet dataSet, TestResultProfile profile, bool own)
        {
            Setup = setup;
            DataSet = dataSet;
            Profile = profile;
            Own = own;
        }

        internal TestSetup Setup { get; private set; }

        internal DataSet DataSet { get; private set; }

        internal TestResultProfile Profile { get; private set; }

        internal bool Own { get; private set; }
    }

    public class DataSet
    {
        public DataSet(AnalysisSuite analysis)
        {
            Analysis = analysis;
            Stream = new TestDataStream();
        }

        public AnalysisSuite Analysis { get; private set; }

        public TestDataStream Stream { get; private set; }

        public AnalysisSuite PresetAnalysis()
        {
            return Analysis;
        }
    }

    public class TestResultRecord
    {
        private readonly TestResultProfile profile;
        private Tp.TestSetup setup;
        private string leaf;
        private DataSet dataSet;

        public TestResultRecord(TestResult result)
        {
            profile = result.Profile;
            Store(result.DataSet.Analysis, result.Setup);
        }

        internal Guid Key { get; set; }

        internal bool Secured { get; set; }

        public TestRecord ToTestRecord()
        {
            string title = string.Format("{0} {1:yyyy-MM-dd HH:mm:ss}", leaf, profile.RecordTime);
            return new TestRecord(Key, title, leaf, profile.ExtraInfo, profile.RecordTime, profile.Iteration, profile.Remarks, profile.RunLinkage);
        }

        public TestSetup RecallSetup()
        {
            return TestSetupImporter.Import(setup);
        }

        public DataSet RecallDataSet()
        {
            return dataSet;
        }

        internal void Store(AnalysisSuite suite, TestSetup testSetup)
        {
            dataSet = new DataSet(suite);
            if (testSetup != null)
            {
                testSetup.Export(out setup);
                leaf = testSetup.Profile.Name;
            }
        }
    }

    public static class OnhandSetupManager
    {
        private static OnhandSetupListSet onhands;

        public static OnhandSetupListSet Onhands
        {
            get { return onhands ?? (onhands = Recall()); }
        }

        public static void Terminate()
        {
            if (onhands != null)
            {
                onhands.Save();
            }
            onhands = null;
        }

        public static void Reset()
        {
            onhands = null;
        }

        public static void Sync()
        {
            if (onhands == null)
            {
                onhands = Recall();
            }
            else
            {
                onhands.Save();
            }
        }

        private static OnhandSetupListSet Recall()
        {
            try
            {
                return (OnhandSetupListSet)FunctionModule.CreateDefaultModuleInstance(typeof(OnhandSetupListSet));
            }
            catch (ModuleNotFoundException)
            {
                return new OnhandSetupListSet();
            }
        }
    }

    public class OnhandSetupListSet : FunctionModule, IOnhandSetupListSet
    {
        private readonly OnhandSetupList effective = new OnhandSetupList();

        public OnhandSetupList EffectiveList
        {
            get { return effective; }
        }

        public List<TestSetupSequenceItem> Items
        {
            get { return effective.Sequence.Items; }
        }
    }

    public class OnhandSetupList
    {
        public OnhandSetupList()
        {
            Name = "Default";
            Sequence = new TestSetupSequence();
        }

        public string Name { get; private set; }

        public TestSetupSequence Sequence { get; private set; }

        public void AssertUniqueness(TestSetup setup)
        {
            if (Sequence.Items.Any(i => i.Setup != setup && i.Profile.Name == setup.Profile.Name))
            {
                throw new ArgumentException("An on-hand setup named '" + setup.Profile.Name + "' already exists in " + Name + ".");
            }
        }
    }

    public class TestSetupSequence
    {
        internal readonly List<TestSetupSequenceItem> Items = new List<TestSetupSequenceItem>();

        public int Count
        {
            get { return Items.Count; }
        }

        public TestSetupSequenceItem this[int index]
        {
            get { return Items[index]; }
        }

        public int IndexOf(ITestSetupSequenceItem item)
        {
            return Items.IndexOf(item as TestSetupSequenceItem);
        }

        public int IndexOf(string profileName)
        {
            return Items.FindIndex(i => i.Profile.Name == profileName);
        }

        public void Add(TestSetupSequenceItem item)
        {
            Items.Add(item);
        }

        public void SwapAt(int index, TestSetupSequenceItem item)
        {
            Items[index] = item;
        }

        public TestSetupSequenceItem FindByKey(string key)
        {
            int index = IndexOf(key);
            return index < 0 ? null : Items[index];
        }
    }

    public class TestSetupSequenceItem : ITestSetupSequenceItem
    {
        private TestSetup setup;

        public TestSetupSequenceItem()
        {
            TestRepeatCount = 1;
            Recording = true;
        }

        public TestSetupSequenceItem(TestSetup setup, bool subjected) : this()
        {
            this.setup = setup;
            Subjected = subjected;
        }

        public bool Subjected { get; set; }

        public int TestRepeatCount { get; set; }

        public bool Recording { get; set; }

        public Tp.TestSetup Content
        {
            get
            {
                Tp.TestSetup t;
                setup.Export(out t);
                return t;
            }
            set { setup = TestSetupImporter.Import(value); }
        }

        public TestSetup Setup
        {
            get { return setup; }
        }

        public TestSetupProfile Profile
        {
            get { return setup.Profile; }
        }

        public TestSetup RecallSetup()
        {
            return TestSetupImporter.Import(Content);
        }
    }

    public static class TestSetupImporter
    {
        public static PrimitiveTestCatalog PrimitiveTestCatalog { get; private set; }

        public static TracerTestCatalog TracerTestCatalog { get; private set; }

        public static void SetPrimitiveTestCatalog(PrimitiveTestCatalog catalog)
        {
            PrimitiveTestCatalog = catalog;
        }

        public static void SetTracerTestCatalog(TracerTestCatalog catalog)
        {
            TracerTestCatalog = catalog;
        }

        internal static TestSetup Import(Tp.TestSetup t)
        {
            var setup = (TestSetup)Activator.CreateInstance(Type.GetType(t.SetupType));
            setup.Import(t);
            return setup;
        }
    }

    public class OnhandSetupPluginProviderGroup : IProgramComponentProviderGroup
    {
        private readonly OnhandSetupListSet onhands;

        public OnhandSetupPluginProviderGroup(string name, OnhandSetupListSet onhands, object options)
        {
            Name = name;
            this.onhands = onhands;
        }

        public string Name { get; private set; }

        public bool HasProgramComponentProvider(IProgramComponent component)
        {
            return component != null && HasProgramComponentProvider(component.ProviderKeyword);
        }

        public bool HasProgramComponentProvider(string providerKeyword)
        {
            return GetProgramComponentProvider(providerKeyword) != null;
        }

        public IProgramComponentProvider GetProgramComponentProvider(string providerKeyword)
        {
            return onhands.Items
                .Select(i => new PluginSocketProvider(new OnhandProvider(i.Profile.Name)) { KeywordPrefix = Name })
                .FirstOrDefault(p => p.Keyword == providerKeyword);
        }

        private class OnhandProvider : PluginProvider
        {
            private readonly string keyword;

            public OnhandProvider(string keyword)
            {
                this.keyword = keyword;
            }

            public override string Keyword
            {
                get { return keyword; }
            }
        }
    }
}

namespace Agilent.B1500.Test.Products.ServiceInterface
{
    public interface ITestRecord
    {
        string TestTarget { get; }
        DateTime RecordTime { get; }
        int IterationIndex { get; }
        string LeafTestSetup { get; }
    }

    public class TestRecord : ITestRecord
    {
        private readonly string title;

        internal TestRecord(Guid key, string title, string leaf, string extraInfo, DateTime recordTime, int iteration, string remarks, Guid runLinkage)
        {
            Key = key;
            this.title = title;
            LeafTestSetup = leaf;
            TestTarget = extraInfo;
            ExtraInfo = extraInfo;
            RecordTime = recordTime;
            IterationIndex = iteration;
            Remarks = remarks;
            RunLinkage = runLinkage;
        }

        public delegate void EventHandler(object sender, TestRecord.EventArgs args);

        public Guid Key { get; private set; }

        public string TestTarget { get; private set; }

        public DateTime RecordTime { get; private set; }

        public int IterationIndex { get; private set; }

        public string LeafTestSetup { get; private set; }

        public string ExtraInfo { get; private set; }

        public string Remarks { get; private set; }

        public Guid RunLinkage { get; private set; }

        public override string ToString()
        {
            return title;
        }

        public class EventArgs : System.EventArgs
        {
            public EventArgs(TestRecord record)
            {
                Record = record;
            }

            public TestRecord Record { get; private set; }
        }
    }

    public interface ITestRecordingSetup
    {
    }

    public interface ITestRecordHeap
    {
    }

    public interface ITestResultDepository
    {
    }

    public interface IOnhandSetupListSet
    {
    }

    public interface ITestSetupSequenceItem
    {
        TestSetupProfile Profile { get; }
    }
}

namespace Agilent.B1500.Test.Products.Transformation
{
    public class TracerTestSetupTransformer
    {
        private readonly ITracerTestOptions options;

        public TracerTestSetupTransformer(ITracerTestOptions options)
        {
            this.options = options;
        }

        public PrimitiveTestSetup Transform(TracerTestSetup setup)
        {
            if (setup == null || !options.TransformToFixedRange)
            {
                return null;
            }
            Type type = setup.GetType();
            Type target = type.Assembly.GetType((type.Namespace + ".IvSweepTestSetup").Replace(".TracerTest.", ".PrimitiveTest.")) ?? typeof(IvSweepTestSetup);
            var primitive = (PrimitiveTestSetup)Activator.CreateInstance(target);
            Agilent.B1500.Transport.TestSetup t;
            setup.Export(out t);
            primitive.Import(t);
            return primitive;
        }
    }
}
