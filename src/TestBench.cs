/*
 * Assembles and owns one test bench: a thermometer, iteration framework, fixture set and console
 * wired together, plus accessors that route onhand setups, records and depository to static
 * managers. The constructor wires callbacks in a fixed order. The matrix manipulation service
 * calls back here to store and check onhand setups, the fixtures ask the console whether it is
 * aborting, and console activity switches the thermometer on and off. Recall methods rebuild
 * setups and analysis from stored records for the fixtures, and store methods write back inside
 * library transactions. Dispose unhooks those callbacks before releasing the parts.
 */
using System;
using System.Threading;

using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Logging;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public class TestBench : AutoMarshalByRefObject, IDisposable, ITestBench
    {
        private Thermometer thermometer;
        private IterationFramework iteration;
        private TestSetupFixtureSet fixtures;
        private Console console;
        private AnalysisSuiteManager analysisSuiteManager;
        private AnalysisSuiteControl analysisControl;
        private AlwgPatternList alwgPatternLibrary;
        /// <summary>
        /// Signalled on every TargetTag assignment; as an AutoResetEvent it releases one waiter and
        /// then resets itself.
        /// </summary>
        private AutoResetEvent targetTagChanged;
        /// <summary>
        /// Last command given to PostUICommand, read back through UIControlCommand by whoever
        /// answers the asserter signal.
        /// </summary>
        private UIControlCommands uiControlCommand;
        /// <summary>
        /// Guards Dispose so a repeated call does nothing.
        /// </summary>
        private bool disposed;
        private Options options;
        private GlobalVariableSetup globalVariables;

        /// <summary>
        /// Builds every dependency with its default constructor, so none of the persisted modules
        /// that TestBenchManager recalls are used here.
        /// </summary>
        public TestBench() : this(new Configuration(),
                                  new IterationFramework(),
                                  new AnalysisSuiteControl(),
                                  new ThermoTriggerList(),
                                  new Options(),
                                  new GlobalVariableSetup())
        {
        }

        public TestBench(SpaConfiguration config,
                         IterationFramework iteration,
                         AnalysisSuiteControl analysisControl,
                         ThermoTriggerList thermoTriggerList,
                         Options options,
                         GlobalVariableSetup globalVariables)
        {
            // Rejects a null config, iteration framework, analysis control, trigger list or
            // options before any wiring starts.
            Throw.ForNullArgs(config, iteration, analysisControl, thermoTriggerList, options);

            this.options = options;
            this.globalVariables = globalVariables;

            // The thermometer must exist first, because the iteration waiter and the fixture set
            // below are both given it.
            thermometer = new Thermometer(config.GetThermometerControl());

            this.iteration = iteration;
            this.iteration.Waiter = new ThermometerIterationWaiter(thermometer, thermoTriggerList);

            fixtures = new TestSetupFixtureSet(config, iteration, analysisControl, thermometer, options);

            MatrixManipulation manipulation = fixtures.MatrixManipulationService;
            // The matrix manipulation service calls back into this bench to store the working
            // setup as an onhand setup and to check a setup against the effective onhand list;
            // Dispose clears both callbacks.
            manipulation.SetStoreTestSetupMethod(StoreAsOnhandSetup);
            manipulation.SetAssertUniquenessMethod(AssertUniqueness);

            console = new Console(fixtures,
                                  this.iteration,
                                  thermoTriggerList,
                                  config.GetPortControl(),
                                  config.GetCalibration(),
                                  config.GetStandbyChannelControl(),
                                  config.GetExternalResourceControl());

            // Set only once the console exists, since the fixtures' abort predicate is the
            // console's IsAborting.
            fixtures.SetAbortPredicate(console.IsAborting);

            console.ActiveChanged += SetupThermometer;

            analysisSuiteManager = new AnalysisSuiteManager();

            this.analysisControl = analysisControl;

            this.alwgPatternLibrary = new AlwgPatternList();

            targetTagChanged = new AutoResetEvent(false);

            // The GPIB interface name and address mask are preset from the bus configuration as
            // the last construction step.
            PresetGpibContext(config);
        }

        public AutoResetEvent TargetTagChanged
        {
            get { return targetTagChanged; }
        }

        /// <summary>
        /// Set by PostUICommand to announce a new command; the syncer below is the handle the
        /// poster then waits on.
        /// </summary>
        readonly AutoResetEvent uiControlRequestedAsseter = new AutoResetEvent(false);

        public AutoResetEvent UIControlRequestedAsserter
        {
            get { return this.uiControlRequestedAsseter; }
        }

        readonly AutoResetEvent uiControlRequestedSyncer = new AutoResetEvent(false);

        public AutoResetEvent UIControlRequestedSyncer
        {
            get { return this.uiControlRequestedSyncer; }
        }


        public UIControlCommands UIControlCommand
        {
            get { return this.uiControlCommand; }
        }

        IConsole ITestBench.Console
        {
            get { return Console; }
        }

        public Console Console
        {
            get { return console; }
        }

        IOnhandSetupListSet ITestBench.OnhandSetups
        {
            get { return OnhandSetups; }
        }

        public OnhandSetupListSet OnhandSetups
        {
            // Read from the static OnhandSetupManager on each access rather than held by this
            // instance; records and depository work the same way through TestResultManager.
            get { return OnhandSetupManager.Onhands; }
        }

        ITestSetupFixtureSet ITestBench.Fixtures
        {
            get { return Fixtures; }
        }

        public TestSetupFixtureSet Fixtures
        {
            get { return fixtures; }
        }

        public string TargetTag
        {
            get { return fixtures.TargetTag; }
            set
            {
                // Null becomes an empty tag and other values are trimmed, so "  A1 " is stored as
                // "A1"; the event is set even when the value is unchanged.
                fixtures.TargetTag = value == null ? string.Empty : value.Trim();
                targetTagChanged.Set();
            }
        }

        ITestRecordingSetup ITestBench.RecordingSetup
        {
            get { return TestResultManager.Setup; }
        }

        ITestRecordHeap ITestBench.Records
        {
            get { return Records; }
        }

        public TestRecordHeap Records
        {
            get { return TestResultManager.Records; }
        }

        ITestResultDepository ITestBench.Depository
        {
            get { return Depository; }
        }

        public TestResultDepository Depository
        {
            get { return TestResultManager.Depository; }
        }

        IAnalysisPreferenceSuite ITestBench.AnalysisPreferenceSuite
        {
            get { return this.analysisSuiteManager; }
        }

        public IAnalysisSuiteControl AnalysisSuiteControl
        {
            get { return this.analysisControl; }
        }

        public IAlwgPatternList AlwgPatternLibrary
        {
            get { return this.alwgPatternLibrary; }
        }

        IThermometer ITestBench.Thermometer
        {
            get { return thermometer; }
        }

        IOptions ITestBench.Options
        {
            get { return this.options; }
        }

        IGlobalVariableSetup ITestBench.GlobalVariables
        {
            get { return this.globalVariables; }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Callbacks are cleared first so the matrix manipulation service stops calling
                // into a bench that is being torn down.
                fixtures.MatrixManipulationService.SetStoreTestSetupMethod(null);
                fixtures.MatrixManipulationService.SetAssertUniquenessMethod(null);

                console.ActiveChanged -= SetupThermometer;
                console.Dispose();
                // The thermometer is aborted before it is disposed.
                thermometer.Abort();
                thermometer.Dispose();
                fixtures.Dispose();

                targetTagChanged.Close();
                uiControlRequestedAsseter.Close();
                uiControlRequestedSyncer.Close();

                // Reached only when every release step succeeded, so a throw partway leaves
                // disposed false and a later call runs the whole sequence again.
                disposed = true;
            }
        }

        public ITestRecord FindTestRecord(IAnalysisSuite suite)
        {
            return TestResultManager.Records.Find(suite);
        }

        /// <summary>
        /// Applies an onhand setup to the fixtures; the item must be in the effective onhand list's
        /// sequence, otherwise MissingOnhandSetupException names its profile and the list.
        /// </summary>
        public void Recall(ITestSetupSequenceItem ohs)
        {
            OnhandSetupList onhands = OnhandSetupManager.Onhands.EffectiveList;
            if (onhands.Sequence.IndexOf(ohs) < 0)
            {
                throw new MissingOnhandSetupException(ohs.Profile.Name, onhands.Name);
            }

            fixtures.SetUp((ohs as TestSetupSequenceItem).RecallSetup());
        }

        /// <summary>
        /// Rebuilds the setup and annotated analysis suite stored for a record and makes them the
        /// fixtures' current setup and suite.
        /// </summary>
        public void Recall(ITestRecord record)
        {
            TestResultRecord tr = TestResultManager.Records.QueryResult(record);

            TestSetup setup = tr.RecallSetup();
            AnalysisSuite suite = Annotate(tr.RecallDataSet().PresetAnalysis(), record);
            TestDataStream stream = tr.RecallDataSet().Stream;

            try
            {
                // Restore brings setup and suite in line with the recorded data stream; a
                // ScriptingException from it is swallowed so the record still loads.
                setup.Restore(suite, stream);
            }
            catch (ScriptingException) { }
            finally
            {
                // Runs even when Restore throws some other exception, so the fixtures always drop
                // the last result and take the recalled setup and suite before that exception
                // propagates.
                fixtures.ClearLastResult();
                fixtures.SetUp(setup, suite);
            }
        }

        public IAnalysisSuite[] RecallAnalysis(ITestRecord[] records)
        {
            ITestSetup[] _;
            return RecallAnalysis(records, out _);
        }

        /// <summary>
        /// Same rebuild as Recall(ITestRecord) for each record but without touching the fixtures;
        /// suites and setups come back in record order, and an empty array yields two empty arrays.
        /// </summary>
        public IAnalysisSuite[] RecallAnalysis(ITestRecord[] records, out ITestSetup[] testSetups)
        {
            Throw.ForNullItem(records);

            TestRecordHeap heap = TestResultManager.Records;
            IAnalysisSuite[] suites = new IAnalysisSuite[records.Length];
            testSetups = new ITestSetup[records.Length];
            for (int i = 0; i < suites.Length; i++)
            {
                ITestRecord record = records[i];
                TestResultRecord tr = TestResultManager.Records.QueryResult(record);

                TestSetup setup = tr.RecallSetup();
                AnalysisSuite suite = Annotate(tr.RecallDataSet().PresetAnalysis(), record);
                TestDataStream stream = tr.RecallDataSet().Stream;

                try
                {
                    // A ScriptingException here is ignored and the suite is still returned for
                    // this record.
                    setup.Restore(suite, stream);
                }
                catch (ScriptingException) { }

                suites[i] = Annotate(suite, record);
                testSetups[i] = setup;
            }

            return suites;
        }

        /// <summary>
        /// The suite is written back together with the setup the fixtures bound to it. Any failure
        /// rolls the transaction back, and only a success commits it.
        /// </summary>
        public void StoreAnalysis(IAnalysisSuite suite)
        {
            ITransaction transaction = LibraryManager.BeginTransaction();
            try
            {
                TestResultManager.Records.Modify(suite, fixtures.FindBoundSetup(suite));
            }
            catch
            {
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null) transaction.Commit();
            }
        }

        /// <summary>
        /// Stores the fixtures' working setup as an onhand setup within one library transaction,
        /// rolling back and rethrowing on failure; this is the method handed to the matrix
        /// manipulation service.
        /// </summary>
        public void StoreAsOnhandSetup()
        {
            ITransaction transaction = LibraryManager.BeginTransaction();
            try
            {
                StoreAsOnhandSetup(fixtures.Working.Setup);
            }
            catch
            {
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null) transaction.Commit();
            }
        }

        /// <summary>
        /// The command is stored, the asserter is set, and the caller then blocks until the syncer
        /// is signalled or 30 seconds pass.
        /// </summary>
        public void PostUICommand(UIControlCommands command)
        {
            this.uiControlCommand = command;

            this.UIControlRequestedAsserter.Set();
            this.UIControlRequestedSyncer.WaitOne(TimeSpan.FromSeconds(30),
                                                  true /* exit sync, leave context */);
        }

        private void StoreAsOnhandSetup(TestSetup setup)
        {
            if (setup == null)
            {
                return;
            }

            // Only primitive setups get DefineChannels called; for any other setup the cast yields
            // null and the check returns at once.
            AssertChannelSetupValidity(setup as PrimitiveTestSetup);

            TestSetupSequenceItem ohs = new TestSetupSequenceItem(setup.PrepareForStoring(), true);

            TestSetupSequence sequence = OnhandSetupManager.Onhands.EffectiveList.Sequence;
            // Onhand entries are keyed by profile name: storing profile "IdVg" while the list
            // holds "IdVg" at index 2 swaps the item at index 2, and a name not found is appended.
            int idx = sequence.IndexOf(setup.Profile.Name);
            if (idx < 0)
            {
                sequence.Add(ohs);
            }
            else
            {
                sequence.SwapAt(idx, ohs);
            }

            ((FunctionModule)OnhandSetupManager.Onhands).Save();
        }

        /// <summary>
        /// Null setups pass unchecked; others are checked by the effective onhand list.
        /// </summary>
        private void AssertUniqueness(TestSetup setup)
        {
            if (setup == null)
            {
                return;
            }

            OnhandSetupManager.Onhands.EffectiveList.AssertUniqueness(setup);
        }

        private static void AssertChannelSetupValidity(PrimitiveTestSetup setup)
        {
            if (setup == null)
            {
                return;
            }

            setup.DefineChannels();
        }

        private static AnalysisSuite Annotate(AnalysisSuite suite, ITestRecord record)
        {
            return TestSetupFixture.Annotate(suite, record);
        }

        /// <summary>
        /// A configured B1500 address of zero or more is masked after the mask is cleared; a
        /// negative address leaves the mask empty.
        /// </summary>
        private static void PresetGpibContext(SpaConfiguration config)
        {
            GpibInterface.GpibInterfaceModule.PresetInterfaceName(config.GetBus().Gpib.GpibInterface.SymbolicName);

            GpibInterface.GpibInterfaceModule.ClearAddressMask();

            int pib = config.GetBus().Gpib.AgilentB1500Address;
            if (pib >= 0)
            {
                GpibInterface.GpibInterfaceModule.MaskAddress(new GpibInterface.ServiceInterface.B1500AddressException(pib));
            }
        }

        /// <summary>
        /// Handler for console ActiveChanged: the thermometer runs while the console state is 0 and
        /// is suspended for any other state.
        /// </summary>
        void SetupThermometer(object sender, EventArgs e)
        {
            if (this.console.State == 0)
            {
                this.thermometer.Resume();
            }
            else
            {
                this.thermometer.Suspend();
            }
        }
    }
}
