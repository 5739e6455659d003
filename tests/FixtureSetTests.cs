/*
 * Tests the bench's fixture set. SetUp hands a setup to a fixture that takes it and makes that
 * fixture Working, and the tracer options can turn a tracer setup into a classic one on the way.
 * The tests also cover which fixture is Working when a bench opens, for each model and online
 * state, and exporting and importing the working setup as a package. Rejected setups and packages,
 * finding the setup bound to an analysis, and clearing last results are covered too. Reopen
 * changes the shared StandIn model and online flag, and Dispose restores them.
 */
using System;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;
using TestSetup = Agilent.B1500.Test.Methods.TestSetup;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Jobs 12 and 13: the tracer test options and the fixture set that takes setups and packages.
    /// </summary>
    public class FixtureSetTests : BenchFixture
    {
        /// <summary>
        /// A TestSetup subtype that no fixture takes, used to provoke both rejection paths.
        /// </summary>
        private class ForeignSetup : TestSetup
        {
        }

        private TestSetupFixtureSet Fixtures
        {
            get { return Bench.Fixtures; }
        }

        /// <summary>
        /// The model and online flag are set between close and create, so the fresh bench starts
        /// with them.
        /// </summary>
        private void Reopen(SpaModel model, bool online)
        {
            Provider.CloseTestBench();
            StandIn.Model = model;
            StandIn.Online = online;
            Bench = (TestBench)Provider.CreateTestBench();
        }

        /// <summary>
        /// Reopen may leave another model or an offline state behind, so both are reset after
        /// base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StandIn.Model = SpaModel.Agb1500;
            StandIn.Online = true;
        }

        [Fact]
        public void SavedTracerOptionsTurnATracerSetupIntoAClassicOne()
        {
            // The options are set on one bench and read back from a freshly created one, which
            // shows that they are saved. TransformToFixedRange stays true for the SetUp below.
            ITracerTestOptions options = ((ITestBench)Bench).Options.TracerTestOptions;
            options.TransformToFixedRange = true;
            options.AcquireAllDataAsDefault = true;
            Provider.CloseTestBench();
            Bench = (TestBench)Provider.CreateTestBench();
            options = ((ITestBench)Bench).Options.TracerTestOptions;
            Assert.True(options.AcquireAllDataAsDefault);

            IvTracerTestSetup tracer = new IvTracerTestSetup { Title = "Curve" };
            tracer.Parameters["Unit"] = "SMU2";
            // With TransformToFixedRange on, the tracer setup reaches the primitive fixture as an
            // IvSweepTestSetup. That setup has the same title and equal parameters, and the
            // primitive fixture becomes Working.
            Fixtures.SetUp(tracer);
            Assert.Same(Fixtures.PrimitiveTest, Fixtures.Working);
            PrimitiveTestSetup fixedRange = Fixtures.PrimitiveTest.Setup;
            Assert.IsType<IvSweepTestSetup>(fixedRange);
            Assert.Equal("Curve", fixedRange.Title);
            Assert.Equal(tracer.Parameters, fixedRange.Parameters);

            // options now refers to the reopened bench, so turning the transform off takes effect
            // at once. The tracer fixture then keeps the original instance.
            options.TransformToFixedRange = false;
            Fixtures.SetUp(tracer);
            Assert.Same(Fixtures.TracerTest, Fixtures.Working);
            Assert.Same(tracer, Fixtures.TracerTest.Setup);
        }

        [Fact]
        public void WorkingFixtureTakesTheSetupUntransformedFirst()
        {
            ((ITestBench)Bench).Options.TracerTestOptions.TransformToFixedRange = true;
            // When the tracer fixture is already Working, it takes the setup as it is, even with
            // the transform on. The primitive fixture is never given a setup.
            Fixtures.Working = Fixtures.TracerTest;
            IvTracerTestSetup tracer = new IvTracerTestSetup();

            Fixtures.SetUp(tracer);

            Assert.Same(Fixtures.TracerTest, Fixtures.Working);
            Assert.Same(tracer, Fixtures.TracerTest.Setup);
            Assert.Null(Fixtures.PrimitiveTest.Setup);
        }

        [Fact]
        public void StartViewIsTracerOnlyForTracerModelsOnline()
        {
            // The default model opens on ApplicationTest. Each listed tracer model opens on
            // TracerTest only when online, and offline B1506A falls back to ApplicationTest.
            Assert.Same(Fixtures.ApplicationTest, Fixtures.Working);
            foreach (SpaModel model in new[] { SpaModel.N1265A, SpaModel.N1266A, SpaModel.B1506A })
            {
                Reopen(model, true);
                Assert.Same(Fixtures.TracerTest, Fixtures.Working);
            }
            Reopen(SpaModel.B1506A, false);
            Assert.Same(Fixtures.ApplicationTest, Fixtures.Working);
        }

        [Fact]
        public void AcceptingFixtureBecomesWorkingAndItsPackageGivesTheSetupBack()
        {
            IvSweepTestSetup setup = new IvSweepTestSetup { Title = "Id-Vd" };
            setup.Parameters["VStop"] = "2.5";
            Fixtures.SetUp(setup);
            Assert.Same(Fixtures.PrimitiveTest, Fixtures.Working);
            Assert.Same(setup, Fixtures.PrimitiveTest.Setup);

            ITestSetupFixtureSet set = Fixtures;
            // Working is switched to ApplicationTest before the import, which shows that the
            // import itself picks the primitive fixture. The import also builds a new setup
            // instance.
            PackageTransporter package = set.ExportWorkingTestSetup();
            set.Working = set.ApplicationTest;
            set.ImportWorkingTestSetup(package);

            Assert.Same(set.PrimitiveTest, set.Working);
            PrimitiveTestSetup imported = Fixtures.PrimitiveTest.Setup;
            Assert.NotSame(setup, imported);
            Assert.IsType<IvSweepTestSetup>(imported);
            Assert.Equal("Id-Vd", imported.Title);
            Assert.Equal(setup.Parameters, imported.Parameters);
        }

        [Fact]
        public void RejectedSetupsAndPackagesLeaveTheWorkingFixture()
        {
            ITestSetupFixtureSet set = Fixtures;
            // On a fresh bench the Working ApplicationTest fixture holds no setup, so there is
            // nothing to export.
            Assert.Throws<NoWorkingTestSetupException>(() => set.ExportWorkingTestSetup());

            // A setup no fixture takes throws NotSupportedException and leaves Working as it was.
            Assert.Throws<NotSupportedException>(() => Fixtures.SetUp(new ForeignSetup()));
            Assert.Same(Fixtures.ApplicationTest, Fixtures.Working);

            // A package whose SetupType names ForeignSetup is refused on import, and Working again
            // stays unchanged.
            Transport.TestSetup foreign = new Transport.TestSetup { SetupType = typeof(ForeignSetup).AssemblyQualifiedName, Title = "Foreign" };
            PackageTransporter package = new TestSetupPackage(foreign).CreateTransporter();
            Assert.Throws<InvalidTestSetupImportException>(() => set.ImportWorkingTestSetup(package));
            Assert.Same(set.ApplicationTest, set.Working);
        }

        [Fact]
        public void BoundSetupIsFoundAndLastResultsAreClearedAcrossFixtures()
        {
            // A run must finish first so that the primitive fixture has a last result and an
            // analysis bound to its setup.
            PrimitiveTestSetupFixture primitive = SetUpClassicTest();
            Console.Run();
            AnswerUntilIdling();
            int cleared = 0;
            // The handler is attached after the run, so only the clears below are counted.
            primitive.LastResultCleared += (sender, args) => cleared++;

            Assert.Same(primitive.Setup, Fixtures.FindBoundSetup(primitive.Analysis));
            // A newly created suite is bound to no fixture's setup, so the lookup returns null.
            Assert.Null(Fixtures.FindBoundSetup(AnalysisSuiteManager.CreateAnalysisSuite()));

            Assert.True(primitive.TestLastResultExists());
            ((ITestSetupFixtureSet)Fixtures).ClearLastResult();
            Assert.False(primitive.TestLastResultExists());
            // Once the result is gone, a second clear raises no event, which is why the count
            // stays at 1.
            Fixtures.ClearLastResult();
            Assert.Equal(1, cleared);
        }
    }
}
