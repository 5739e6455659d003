/*
 * Holds one each of the application, primitive, tracer and preset test setup fixtures and tracks
 * which one is the working fixture. Export, target tag reads and resource label queries go to the
 * working fixture. Setup and import calls probe the fixtures in array order, and the first one
 * that accepts becomes working. The constructor picks the starting fixture from the instrument
 * model when the instrument is online, and uses the application fixture when it is offline.
 * Dispose unhooks and releases everything and leaves an empty fixture array behind.
 */
using System;
using System.Threading;
using AgB1500A = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using AgGeneric = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using AgSpa = Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Bench
{
    using Analysis.Methods;
    using Analysis.Methods.ServiceInterface;
    using Bench.ServiceInterface;
    using Instrumentation.Configuration;
    using DataModels;
    using InterOpModels;
    using Methods;
    using Methods.ApplicationTest;
    using Methods.PrimitiveTest;
    using Methods.TracerTest;
    using Products.ServiceInterface;
    using Transport.ServiceInterface;

    using Spa = Instrumentation.Models.Spa.Primitives;

    /// <summary>
    /// a set of test setup fixtures available in a test view
    /// </summary>
    /// <remarks>class for use in the service layer</remarks>
    public partial class TestSetupFixtureSet : AutoMarshalByRefObject, ITestSetupFixtureSet, IDisposable
    {
        /// <summary>
        /// These four auto-reset events start unsignaled and are handed out through the properties
        /// below. Dispose closes them, so callers must not wait on or set them after disposal.
        /// </summary>
        private AutoResetEvent workingTestSetupChangeAsserter;
        private AutoResetEvent workingTestSetupChangeSyncer;
        private AutoResetEvent parameterChangeAsserter;
        private AutoResetEvent parameterChangeSyncer;
        private ApplicationTestSetupFixture applicationTest;
        private PrimitiveTestSetupFixture primitiveTest;
        private TracerTestSetupFixture tracerTest;
        private PresetTestSetupFixture presetTest;
        /// <summary>
        /// Holds the same four fixtures in the fixed probe order application, primitive, tracer,
        /// preset. Every loop here walks this array, so the order decides which fixture wins when
        /// more than one accepts.
        /// </summary>
        private TestSetupFixture[] fixtures;
        /// <summary>
        /// Always one of the elements of fixtures until Dispose sets it to null. The Working setter
        /// enforces this membership.
        /// </summary>
        private TestSetupFixture working;
        private MatrixManipulation matrixManipulation;
        private IOptions options;

        public TestSetupFixtureSet()
            : this(
                new Configuration(),
                new NullTestInfo(),
                new AnalysisSuiteControl(),
                new NullThermometer(),
                new Options()
            )
        {
        }

        public TestSetupFixtureSet(SpaConfiguration config, ITestInfo info, AnalysisSuiteControl analysisControl, IThermometer thermometer, IOptions options)
        {
            // Only config and info are checked for null; the other arguments pass straight to the
            // fixtures.
            Throw.ForNullArgs(config, info);

            this.workingTestSetupChangeAsserter = new AutoResetEvent(false);
            this.workingTestSetupChangeSyncer = new AutoResetEvent(false);
            this.parameterChangeAsserter = new AutoResetEvent(false);
            this.parameterChangeSyncer = new AutoResetEvent(false);
            this.applicationTest = new ApplicationTestSetupFixture(info, analysisControl, thermometer, options);
            this.applicationTest.SetPrimaryTargetModel(config.QuerySpaModelName());
            this.primitiveTest = new PrimitiveTestSetupFixture(info, analysisControl, thermometer, options);
            this.tracerTest = new TracerTestSetupFixture(info, thermometer, options);
            this.presetTest = new PresetTestSetupFixture(info, analysisControl, thermometer, options);
            this.fixtures = new TestSetupFixture[] { this.applicationTest, this.primitiveTest, this.tracerTest, this.presetTest };
            TestSetupFixtureSet.SetCmaFunctions(config, this.fixtures);
            // When online, the model decides the starting fixture (see PredicateOnlineDefault).
            // When offline, the application fixture is always the starting one.
            this.working = TestSetupFixtureSet.TestOnlineOperation() == true
                ? TestSetupFixtureSet.PredicateOnlineDefault(
                        config,
                        this.applicationTest,
                        this.primitiveTest,
                        this.tracerTest,
                        this.presetTest
                    )
                : this.applicationTest;

            this.matrixManipulation = new MatrixManipulation();
            MatrixPresetFixture sub = this.matrixManipulation.Fixture;
            // The matrix fixture calls back into QueryResourceLabels, which reads working at call
            // time. Its labels therefore follow later changes of the working fixture.
            sub.SetQueryResourceLabelsDelegate(new MatrixPresetFixture.QueryResourceLabelsDelegate(this.QueryResourceLabels));

            this.options = options;
        }

        public void Dispose()
        {
            // The callback is cleared first so the matrix fixture stops calling into this set
            // before the fixtures it reads are disposed.
            this.matrixManipulation.Fixture.SetQueryResourceLabelsDelegate(null);
            this.applicationTest.Dispose();
            this.primitiveTest.Dispose();
            this.tracerTest.Dispose();
            this.presetTest.Dispose();
            this.matrixManipulation.Dispose();
            this.workingTestSetupChangeAsserter.Close();
            this.workingTestSetupChangeSyncer.Close();
            this.parameterChangeAsserter.Close();
            this.parameterChangeSyncer.Close();
            this.applicationTest = null;
            this.primitiveTest = null;
            this.tracerTest = null;
            this.presetTest = null;
            this.matrixManipulation = null;
            // An empty array rather than null lets ClearLastResult, SetAbortPredicate and the
            // SetupRecorded accessors run as no-ops after disposal. Members that read working fail
            // instead.
            this.fixtures = new TestSetupFixture[0];
            this.working = null;
        }

        /// <summary>
        /// The handler is attached to each fixture, so a record raised by any of them, working or
        /// not, reaches it. A handler added after Dispose is attached to nothing.
        /// </summary>
        public event TestRecord.EventHandler SetupRecorded
        {
            add { foreach (TestSetupFixture s in this.fixtures) { s.SetupRecorded += value; } }
            remove { foreach (TestSetupFixture s in this.fixtures) { s.SetupRecorded -= value; } }
        }


        public AutoResetEvent WorkingTestSetupChangeAsserter
        {
            get { return this.workingTestSetupChangeAsserter; }
        }


        public AutoResetEvent WorkingTestSetupChangeSyncer
        {
            get { return this.workingTestSetupChangeSyncer; }
        }


        public AutoResetEvent ParameterChangeAsserter
        {
            get { return this.parameterChangeAsserter; }
        }


        public AutoResetEvent ParameterChangeSyncer
        {
            get { return this.parameterChangeSyncer; }
        }


        ITestSetupFixture ITestSetupFixtureSet.Working
        {
            get { return this.Working; }
            // A null value throws ArgumentNullException. A non-null value that is not a
            // TestSetupFixture becomes null, and the class setter then rejects it with
            // ArgumentException.
            set { Throw.ForNull(value); this.Working = value as TestSetupFixture; }
        }


        /// <summary>
        /// Accepts only one of this set's four fixtures. Any other object, including null, gives
        /// ArgumentException and leaves working unchanged.
        /// </summary>
        public TestSetupFixture Working
        {
            get { return this.working; }
            set
            {
                try
                {
                    // IndexOf returns -1 when the value is not in the set, and indexing at -1
                    // throws IndexOutOfRangeException.
                    this.working = this.fixtures[Array.IndexOf(this.fixtures, value)];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new ArgumentException();
                }
            }
        }


        IApplicationTestSetupFixture ITestSetupFixtureSet.ApplicationTest
        {
            get { return this.applicationTest; }
        }


        public ApplicationTestSetupFixture ApplicationTest
        {
            get { return this.applicationTest; }
        }


        IPrimitiveTestSetupFixture ITestSetupFixtureSet.PrimitiveTest
        {
            get { return this.primitiveTest; }
        }


        public PrimitiveTestSetupFixture PrimitiveTest
        {
            get { return this.primitiveTest; }
        }


        ITracerTestSetupFixture ITestSetupFixtureSet.TracerTest
        {
            get { return this.tracerTest; }
        }


        public TracerTestSetupFixture TracerTest
        {
            get { return this.tracerTest; }
        }


        IPresetTestSetupFixture ITestSetupFixtureSet.PresetTest
        {
            get { return this.presetTest; }
        }


        public PresetTestSetupFixture PresetTest
        {
            get { return this.presetTest; }
        }


        Methods.PrimitiveTest.ServiceInterface.IMatrixManipulation ITestSetupFixtureSet.MatrixManipulationService
        {
            get { return this.matrixManipulation; }
        }


        public MatrixManipulation MatrixManipulationService
        {
            get { return this.matrixManipulation; }
        }


        /// <summary>
        /// Hands the same predicate to each fixture. A null predicate is rejected before any
        /// fixture is touched.
        /// </summary>
        public void SetAbortPredicate(Func<bool> isAborting)
        {
            Throw.ForNull(isAborting);
            foreach (TestSetupFixture setup in this.fixtures)
            {
                setup.SetIsAborting(isAborting);
            }
        }


        public string TargetTag
        {
            // Reads from the working fixture, while the setter writes every fixture, so the tag
            // stays the same when the working fixture changes.
            get { return this.working.TargetTag; }
            set
            {
                for (int i = 0; i < this.fixtures.Length; i++)
                {
                    this.fixtures[i].TargetTag = value;
                }
            }
        }


        /// <summary>
        /// Offers the setup as given to the working fixture first. Only if that fixture declines
        /// are all fixtures probed in array order, the working one included, with the transformed
        /// setup. Example: if the working fixture refuses and the tracer fixture (third in the
        /// array) accepts the transformed form, the tracer fixture becomes working. When no fixture
        /// accepts, NotSupportedException is thrown and working is unchanged.
        /// </summary>
        public void SetUp(TestSetup setup)
        {
            Throw.ForNull(setup);

            if (this.working.SetUp(setup) == true)
                return;

            for (int i = 0; i < this.fixtures.Length; i++)
            {
                TestSetupFixture fixture = this.fixtures[i];
                // Transform runs again for each fixture probed. A setup it does not convert passes
                // through unchanged.
                if (fixture.SetUp(TestSetupFixtureSet.Transform(setup, this.options)) == true)
                {
                    this.working = fixture;
                    return;
                }
            }

            throw new NotSupportedException("Unsupported type of test setup: " + setup.GetType() + "");
        }


        /// <summary>
        /// Unlike the one-argument form, this skips the working-first attempt and the transform.
        /// The first fixture in array order that accepts the setup with its suite becomes working;
        /// if none accepts, ArgumentException is thrown.
        /// </summary>
        public void SetUp(TestSetup setup, AnalysisSuite analysis)
        {
            Throw.ForNullArgs(setup, analysis);

            for (int i = 0; i < this.fixtures.Length; i++)
            {
                if (this.fixtures[i].SetUp(setup, analysis) == true)
                {
                    this.working = this.fixtures[i];
                    return;
                }
            }

            throw new ArgumentException();
        }


        /// <summary>
        /// The first fixture whose ImportSetup returns true becomes working. If none does,
        /// InvalidTestSetupImportException is thrown and working is unchanged.
        /// </summary>
        public void ImportWorkingTestSetup(PackageTransporter transporter)
        {
            for (int i = 0; i < this.fixtures.Length; i++)
            {
                if (this.fixtures[i].ImportSetup(transporter) == true)
                {
                    this.working = this.fixtures[i];
                    return;
                }
            }

            throw new InvalidTestSetupImportException();
        }


        /// <summary>
        /// Exports only the working fixture's setup.
        /// </summary>
        public PackageTransporter ExportWorkingTestSetup()
        {
            return this.working.ExportSetup();
        }


        /// <summary>
        /// Returns the first non-null fixture setup, in array order, that is bound to the suite, or
        /// null if there is none. Working is not changed.
        /// </summary>
        public TestSetup FindBoundSetup(IAnalysisSuite suite)
        {
            for (int i = 0; i < this.fixtures.Length; i++)
            {
                TestSetup setup = this.fixtures[i].Setup;
                if (setup != null && setup.IsBound(suite) == true)
                {
                    return setup;
                }
            }

            return null;
        }


        public void ClearLastResult()
        {
            for (int i = 0; i < this.fixtures.Length; i++)
            {
                this.fixtures[i].ClearLastResult();
            }
        }


        private AgGeneric.ResourceLabelTable QueryResourceLabels()
        {
            return this.working.QueryResourceLabels();
        }


        /// <summary>
        /// Reports online unless AssertOnline throws OfflineOperationException. Any other exception
        /// from it propagates out of the constructor.
        /// </summary>
        private static bool TestOnlineOperation()
        {
            try
            {
                AgSpa.GlobalContext.Context.Cuio.AssertOnline();
            }
            catch (Spa.ServiceInterface.OfflineOperationException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// The three listed models start on the tracer fixture, and every other model starts on the
        /// application fixture. The primitive and preset fixtures are never chosen here.
        /// </summary>
        private static TestSetupFixture PredicateOnlineDefault(SpaConfiguration configuration, ApplicationTestSetupFixture applicationTest, PrimitiveTestSetupFixture primitiveTest, TracerTestSetupFixture tracerTest, PresetTestSetupFixture presetTest)
        {
            switch (configuration.QuerySpaModel())
            {
                case Instrumentation.Configuration.ServiceInterface.SpaModel.N1265A: return tracerTest;
                case Instrumentation.Configuration.ServiceInterface.SpaModel.N1266A: return tracerTest;
                case Instrumentation.Configuration.ServiceInterface.SpaModel.B1506A: return tracerTest;
                default: return applicationTest;
            }
        }


        private static TestSetup Transform(TestSetup setup, IOptions options)
        {
            // A setup that is not a TracerTestSetup reaches the transformer as null. A null result
            // from the transformer falls back to the original setup.
            return new Products.Transformation.TracerTestSetupTransformer(options.TracerTestOptions).Transform(setup as TracerTestSetup) ?? setup;
        }


        private static AgB1500A.ICmaConfigurator GetConfigurator(Instrumentation.Models.AgB1500A.Functions.ServiceInterface.IDeviceCapacitanceSelectorControl cmaControl)
        {
            return cmaControl.Configurator.Cma;
        }

    }
}
