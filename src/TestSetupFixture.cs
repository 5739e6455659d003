/*
 * An abstract base that runs a test setup supplied by a subclass, gives its scripts a context of
 * built-in functions, and turns the results into stored test records. RunSetup takes the
 * subclass's setup, evaluates it in a fresh script context, binds output to a new analysis
 * selector and runs it. StoreSealedData and DispatchDataReady have the signature of TestSetup data
 * handlers; the first stores results through StoreTestRecord and the second forwards data to
 * DataReady subscribers. All records share the ITestInfo, the run linkage Guid, the securing flag
 * and the held last result, which FlushLastResult or ClearLastResult later settle.
 */
namespace Agilent.B1500.Test.Bench
{
    using System;
    using ServiceInterface;
    using Agilent.B1500.Analysis.Methods;
    using Agilent.B1500.CommandInterface;
    using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Logging.ServiceInterface;
    using Agilent.B1500.NlsModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.ScriptingModels;
    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.Test.Methods.PrimitiveTest;
    using Agilent.B1500.Test.Methods.TracerTest;
    using Agilent.B1500.Test.Products;
    using Agilent.B1500.Test.Products.ServiceInterface;
    using Agilent.B1500.Transport;
    using Agilent.B1500.Transport.ServiceInterface;
    using Agilent.B1500.Utils;
    using TestSetup = Agilent.B1500.Test.Methods.TestSetup;

    /// <summary>
    /// The three event fields start as no-op Fallback delegates, so they can be invoked directly
    /// without a null check.
    /// </summary>
    public abstract class TestSetupFixture : AutoMarshalByRefObject, ITestSetupFixture
    {
        public const string TemplateDirectory = "Templates";

        protected ITestInfo info;

        protected IThermometer thermometer;

        protected IOptions options;

        protected AnalysisSuiteControl analysisControl;

        /// <summary>
        /// Passed to Recorder.Push when StoreTestRecord stores a result; it starts true and is
        /// switched by UnsecureRecords and SecureRecords.
        /// </summary>
        private bool securing;
        /// <summary>
        /// Copied into every TestResultProfile, so records from one run share a value until
        /// RenewRunLinkage replaces it.
        /// </summary>
        private Guid runLinkage;
        private String targetTag;
        /// <summary>
        /// The result most recently pushed for the working setup; FlushLastResult pushes it again
        /// and ClearLastResult drops it.
        /// </summary>
        private TestResult lastResult;
        private EventHandler dataReady;
        private TestRecord.EventHandler setupRecorded;
        private EventHandler lastResultCleared;
        /// <summary>
        /// Read only when a pool is built, so a delegate set later through SetIsAborting reaches
        /// scripts only in contexts created after that call.
        /// </summary>
        private Func<Boolean> isAborting;
        /// <summary>
        /// Like isAborting, this set is captured when the pool is built, not when a script runs.
        /// </summary>
        private DeviceCapacitanceSelectorFunctionSet cmaFunctions;
        private bool exportExcelEnabled;
        private bool exportImageEnabled;
        private bool exportParametersEnabled;

        public abstract bool SetUp(TestSetup setup);

        public abstract bool SetUp(TestSetup setup, AnalysisSuite analysis);

        public abstract bool ImportSetup(PackageTransporter transporter);

        protected abstract TestSetup GetSetup();

        protected abstract AnalysisSuite GetAnalysis();

        protected abstract void BindOutput(AnalysisSuiteSelector analysisSelector);


        protected TestSetupFixture(ITestInfo info, AnalysisSuiteControl analysisControl, IThermometer thermometer, IOptions options)
        {
            // options is not checked and may be null.
            Throw.ForNullArgs(info, analysisControl, thermometer);

            this.info = info;
            this.analysisControl = analysisControl;

            this.securing = true;
            this.runLinkage = Guid.NewGuid();
            this.targetTag = String.Empty;
            this.lastResult = null;
            this.dataReady = Fallback;
            this.setupRecorded = Fallback;
            this.lastResultCleared = Fallback;

            this.thermometer = thermometer;
            this.options = options;

            this.isAborting = () => false;
            this.cmaFunctions = DeviceCapacitanceSelectorFunctionSet.Null;

            this.exportExcelEnabled = false;
            this.exportImageEnabled = false;
            this.exportParametersEnabled = false;
        }

        public event EventHandler DataReady
        {
            add { this.dataReady += value; }
            remove { this.dataReady -= value; }
        }

        public event TestRecord.EventHandler SetupRecorded
        {
            add { this.setupRecorded += value; }
            remove { this.setupRecorded -= value; }
        }

        public event EventHandler LastResultCleared
        {
            add { this.lastResultCleared += value; }
            remove { this.lastResultCleared -= value; }
        }

        public virtual bool SelfIterative
        {
            get { return false; }
        }

        ITestSetup ITestSetupFixture.Setup
        {
            get { return this.Setup; }
        }

        public TestSetup Setup
        {
            get { return this.GetSetup(); }
        }

        IAnalysisSuite ITestSetupFixture.Analysis
        {
            get { return this.Analysis; }
        }

        public AnalysisSuite Analysis
        {
            get { return this.GetAnalysis(); }
        }

        public String TargetTag
        {
            get { return this.targetTag; }
            // A null tag becomes an empty string, and the value is written to both the field and
            // info.Target. CreateTestResultProfile reads info.Target, so the two stay in step.
            set { this.info.Target = this.targetTag = ((value == null) ? String.Empty : value); }
        }

        public bool ExportExcelEnabled
        {
            get { return this.exportExcelEnabled; }
            set { this.exportExcelEnabled = value; }
        }

        public bool ExportImageEnabled
        {
            get { return this.exportImageEnabled; }
            set { this.exportImageEnabled = value; }
        }

        public bool ExportParametersEnabled
        {
            get { return this.exportParametersEnabled; }
            set { this.exportParametersEnabled = value; }
        }


        public void SetIsAborting(Func<Boolean> isAborting)
        {
            Throw.ForNull(isAborting);
            this.isAborting = isAborting;
        }

        public void FlushLastResult()
        {
            // The guard is needed because FlushLastTestRecord pushes lastResult without checking
            // it.
            if (this.lastResult != null)
            {
                FlushLastTestRecord();
            }
        }

        public void ClearLastResult()
        {
            if (this.lastResult != null)
            {
                // Unlike FlushLastResult, this drops the held result without storing it, but it
                // still raises LastResultCleared.
                NullifyLastResult();
            }
        }

        public bool TestLastResultExists()
        {
            return this.lastResult != null;
        }

        public void UnsecureRecords()
        {
            this.securing = false;
        }

        public void SecureRecords()
        {
            // Later pushes are secured, and Records.Secure is also applied to the records that are
            // already stored.
            this.securing = true;
            TestResultManager.Records.Secure();
        }

        public Guid RenewRunLinkage()
        {
            return this.runLinkage = Guid.NewGuid();
        }

        public TestSetupFixture PresetTestInfo()
        {
            // Resets the per-device fields and copies the stored tag back into info.Target. It
            // returns this so calls can be chained.
            this.ClearDeviceIDSupplement();
            this.ClearRemarks();
            this.info.Target = this.targetTag;

            return this;
        }

        public virtual bool RunSetup()
        {
            // With no working setup the method returns false and does no work.
            TestSetup setup = this.GetSetup();
            if (setup == null)
            {
                return false;
            }

            // The setup is evaluated in a new script context before output is bound and the run
            // starts.
            setup.Evaluate(this.CreateScriptContext());
            // Each run gets a new selector over an empty AnalysisSuiteSet, using the selection
            // mode that analysisControl holds at that moment.
            this.BindOutput(CreateAnalysisSuiteSelector(this.analysisControl));

            return setup.Run();
        }

        public virtual void EndDebugging()
        {
        }

        /// <exception cref="NoWorkingTestSetupException"></exception>
        public PackageTransporter ExportSetup()
        {
            TestSetup setup = this.GetSetup();

            if (setup == null)
            {
                // The exception is thrown only when there is no working setup; otherwise the setup
                // is exported into a package and a transporter is returned.
                throw new NoWorkingTestSetupException();
            }

            Agilent.B1500.Transport.TestSetup transportableSetup;
            setup.Export(out transportableSetup);

            return new TestSetupPackage(transportableSetup).CreateTransporter();
        }

        public virtual ResourceLabelTable QueryResourceLabels()
        {
            return new ResourceLabelTable();
        }

        public void SetCmaFunctions(DeviceCapacitanceSelectorFunctionSet functions)
        {
            this.cmaFunctions = functions;
        }

        public static AnalysisSuite Annotate(AnalysisSuite suite, ITestRecord record)
        {
            // Checks both arguments for null, then applies the same annotation used for stored
            // records.
            Throw.ForNullArgs(suite, record);
            return SetAnnotation(suite, record);
        }

        protected virtual void UpdateTestInfoForEachTestRecord()
        {
            // CreateTestResultProfile numbers the profile as info.Count + 1 before this count-up
            // runs. For example, with Count at 4 the record is numbered 5, and only then is the
            // count advanced.
            this.info.CountUp();
        }

        protected IScriptContext CreateScriptContext()
        {
            // Every call builds a new pool, so the context reflects the current isAborting,
            // cmaFunctions, info and thermometer.
            return new ScriptContext().CreateInnerScopeContext(this.CreateAddonPool());
        }

        protected IdentifiableScriptObjectPool CreateAddonPool()
        {
            // The pool collects the matrix, interoperation, test info, thermometer, abortable,
            // N1272A and gate charge function sets in that order.
            IdentifiableScriptObjectPool pool = new IdentifiableScriptObjectPool();
            this.PoolMatrixFunctions(pool);
            this.PoolInteroperationFunctions(pool);
            this.PoolTestInfoFunctions(pool);
            this.PoolThermometerFunctions(pool);
            this.PoolAbortableFunctions(pool);
            this.PoolN1272AFunctions(pool);
            this.PoolGateChargeFunctions(pool);
            return pool;
        }

        protected IScriptContext CreateThermometerScriptContext()
        {
            // Scripts evaluated in this context see only the thermometer functions.
            return new ScriptContext().CreateInnerScopeContext(this.CreateThermometerFunctionPool());
        }

        protected IdentifiableScriptObjectPool CreateThermometerFunctionPool()
        {
            IdentifiableScriptObjectPool pool = new IdentifiableScriptObjectPool();
            this.PoolThermometerFunctions(pool);
            return pool;
        }

        protected void DispatchDataReady(TestSetup sender, TestSetup.DataEventArgs args)
        {
            // Subscribers receive the fixture as sender, not the TestSetup that raised the data.
            dataReady(this, args);
        }

        protected void StoreSealedData(TestSetup sender, TestSetup.DataEventArgs args)
        {
            // A failure is logged and then rethrown, so the caller still sees it. NlsException is
            // logged through its NlsMessage, and any other exception through ToString.
            try
            {
                StoreTestRecord(args.TestSetup, args.AnalysisSuite);
            }
            catch (Agilent.B1500.Nls.NlsException e)
            {
                Log(e.NlsMessage);
                throw e;
            }
            catch (Exception e)
            {
                Log(e.ToString());
                throw e;
            }
        }

        private void ClearDeviceIDSupplement()
        {
            this.info.DeviceIDSupplement = String.Empty;
        }

        private void ClearRemarks()
        {
            this.info.Remarks = String.Empty;
        }


        private void PoolAbortableFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = AbortableFunctionProvider.CreateFunctionSet(this.isAborting);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolMatrixFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = MatrixFunctionProvider.CreateMatrixFunctionSet(GlobalContext.Context.Matrix);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolInteroperationFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = InteroperationFunctionProvider.CreateInteroperationFunctionSet();
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolTestInfoFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = TestInfoFunctionProvider.CreateTestInfoFunctionSet(this.info);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolThermometerFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = ThermometerFunctionProvider.CreateThermometerFunctionSet(this.thermometer);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolN1272AFunctions(IdentifiableScriptObjectPool pool)
        {
            Function[] functionSet = N1272AFunctionProvider.CreateN1272AFunctionSet(this.cmaFunctions);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }

        private void PoolGateChargeFunctions(IdentifiableScriptObjectPool pool)
        {
            // The target is passed as a lambda, so these functions read info.Target when they run
            // rather than when the pool is built.
            Function[] functionSet = GateChargeFunctionProvider.CreateGateChargeFunctionSet(this.isAborting, () => this.info.Target);
            foreach (Function function in functionSet)
            {
                pool.Add(function);
            }
        }


        private void StoreTestRecord(TestSetup setup, AnalysisSuite analysis)
        {
            // A null analysis is replaced by a new suite from AnalysisSuiteManager, so the DataSet
            // always has a suite.
            DataSet dataSet = new DataSet((analysis == null) ? AnalysisSuiteManager.CreateAnalysisSuite() : analysis);

            TestResultProfile profile = CreateTestResultProfile();

            // This is a reference comparison with the working setup. Only that setup's results are
            // pushed, held as lastResult, counted and announced; results from any other setup are
            // piled with the flag false and raise no event.
            if (setup == this.GetSetup())
            {
                // lastResult is assigned inside the Push call, so it is set before the test info
                // count changes.
                TestResultRecord record = TestResultManager.Recorder.Push(this.lastResult = new TestResult(setup, dataSet, profile, true), this.securing);
                
                UpdateTestInfoForEachTestRecord();

                TestRecord testRecord = record.ToTestRecord();

                // The record's key and details are written into the stored data set's own analysis
                // before subscribers are told.
                SetAnnotation(dataSet.Analysis, testRecord);
                setupRecorded(this, new TestRecord.EventArgs(testRecord));
            }
            else
            {
                TestResultManager.Recorder.Pile(new TestResult(setup, dataSet, profile, false));
            }
        }

        /// <summary>
        /// Creates a test record without updating test info.
        /// </summary>
        /// <param name="setup"></param>
        /// <param name="analysis"></param>
        /// <returns>new test record</returns>
        public TestResultRecord CreateTestResultRecord(TestSetup setup, AnalysisSuite analysis)
        {
            // Follows the same steps as StoreTestRecord but pushes nothing, leaves lastResult and
            // the count alone, and returns null for any setup other than the working one.
            DataSet dataSet = new DataSet((analysis == null) ? AnalysisSuiteManager.CreateAnalysisSuite() : analysis);

            TestResultProfile profile = CreateTestResultProfile();

            if (setup == this.GetSetup())
            {
                TestResultRecord record = new TestResultRecord(new TestResult(setup, dataSet, profile, true));
                TestRecord testRecord = record.ToTestRecord();

                SetAnnotation(dataSet.Analysis, testRecord);
                setupRecorded(this, new TestRecord.EventArgs(testRecord));

                return record;
            }
            else
            {
                return null;
            }
        }


        private void FlushLastTestRecord()
        {
            // This push always passes true for securing, whatever the field holds. The annotation
            // goes onto the fixture's current analysis, not onto the suite stored with the result.
            TestRecord testRecord = TestResultManager.Recorder.Push(this.lastResult, true).ToTestRecord();
            SetAnnotation(this.GetAnalysis(), testRecord);
            setupRecorded(this, new TestRecord.EventArgs(testRecord));

            NullifyLastResult();
        }

        private void NullifyLastResult()
        {
            this.lastResult = null;
            // The event is raised after the field is cleared, so handlers see TestLastResultExists
            // return false.
            lastResultCleared(this, EventArgs.Empty);
        }

        private TestResultProfile CreateTestResultProfile()
        {
            // Target text, temperature text and device ID supplement are joined with no separator;
            // for example, target "W1" and supplement "-3" give "W1", then the temperature text,
            // then "-3".
            String extraInformationText = this.info.Target + this.thermometer.TextizeTemperature() + this.info.DeviceIDSupplement;
            // The record time is the local DateTime.Now at the moment the profile is built, and
            // the number is one past the current count.
            return new TestResultProfile(extraInformationText, DateTime.Now, this.info.Count + 1, this.runLinkage) { Remarks = this.info.Remarks };
        }

        private static AnalysisSuiteSelector CreateAnalysisSuiteSelector(AnalysisSuiteControl analysisControl)
        {
            return new AnalysisSuiteSelector(new AnalysisSuiteSet()) { Mode = analysisControl.SelectionMode };
        }

        private static AnalysisSuite SetAnnotation(AnalysisSuite suite, ITestRecord record)
        {
            // Only a TestRecord gives a real key; any other ITestRecord gives Guid.Empty, and then
            // the suite's setup fields are left unchanged.
            suite.SetStoreKey(GetStoreKey(record));

            if (suite.StoreKey != Guid.Empty)
            {
                suite.Setup.Title = record.ToString();
                suite.Setup.DeviceID = record.TestTarget;
                suite.Setup.RecordTime = record.RecordTime;
                // IterationIndex is narrowed to int with an unchecked cast.
                suite.Setup.IterationCount = (int)record.IterationIndex;

                suite.Setup.Vector.Graph.Name = record.LeafTestSetup;
            }

            return suite;
        }

        private static Guid GetStoreKey(ITestRecord record)
        {
            return (record is TestRecord) ? (record as TestRecord).Key : Guid.Empty;
        }


        private static void Log(Agilent.B1500.Nls.NlsMessage msg)
        {
            // A new writer is created for each message and closed in the finally block even when
            // Write throws.
            ILogWriter writer = new Agilent.B1500.Logging.LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(msg));
            }
            finally
            {
                writer.Close();
            }

        }

        private static void Log(string msg)
        {
            ILogWriter writer = new Agilent.B1500.Logging.LoggingServiceProvider().CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(msg));
            }
            finally
            {
                writer.Close();
            }

        }

        /// <summary>
        /// No-op handlers that give the event fields a non-null starting value.
        /// </summary>
        private static void Fallback(Object sender, EventArgs e)
        {
        }

        private static void Fallback(Object sender, TestRecord.EventArgs args)
        {
        }

        /// <summary>
        /// The base reports false; subclasses may override this.
        /// </summary>
        public virtual bool ExportFileExecuted()
        {
            return false;
        }
    }
}
