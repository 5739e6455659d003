/*
 * Checks classic tests from the model's primitive-test catalog and the tracer fixture. Reopen
 * closes the bench, sets StandIn.Model and opens a new bench, so the catalog and setups are
 * rebuilt for that model. Dispose puts the default model back after the base cleanup, because the
 * model is process-wide. The tests run the last catalog entry and check its record and resource
 * label, compare each model's catalog setup types in order, and run a tracer iteration and recall
 * its record. They also list and apply template files from the user configuration folder, and
 * store graph traits across a reopen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;
using Pt = Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Jobs 15 and 16: classic tests of the model's catalog, and tracer runs, templates and traits.
    /// </summary>
    public class ClassicAndTracerTests : BenchFixture
    {
        /// <summary>
        /// Goes through Bench on every read, so it follows a reopened bench.
        /// </summary>
        private TracerTestSetupFixture Tracer
        {
            get { return Bench.Fixtures.TracerTest; }
        }

        /// <summary>
        /// The model changes between closing and opening, so the bench opened here is the one built
        /// for that model.
        /// </summary>
        private void Reopen(SpaModel model)
        {
            Provider.CloseTestBench();
            StandIn.Model = model;
            Bench = (TestBench)Provider.CreateTestBench();
        }

        /// <summary>
        /// base.Dispose closes the bench first; only then is the default model restored for the
        /// next test.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StandIn.Model = SpaModel.Agb1500;
        }

        [Fact]
        public void ClassicTestOfTheCatalogRunsToARecordAndLabelsItsUnits()
        {
            IPrimitiveTestSetupFixture primitive = ((ITestBench)Bench).Fixtures.PrimitiveTest;
            PrimitiveTestCatalog catalog = (PrimitiveTestCatalog)primitive.Catalog;
            // Count - 1 picks the last provider; on the default model, which lists 8, that is
            // index 7.
            primitive.SetUp(catalog[catalog.Count - 1]);
            Bench.Fixtures.Working = Bench.Fixtures.PrimitiveTest;
            Console.Run();
            AnswerUntilIdling();

            Assert.IsType<VersatileTestSetup>(primitive.Setup);
            Assert.Equal("Versatile", Console.LastRecord.LeafTestSetup);
            ResourceLabelTable labels = Bench.Fixtures.MatrixManipulationService.Fixture.QueryResourceLabels();
            // The resource labels come from the matrix manipulation service after the run, and
            // SMU1 is labelled "Unit".
            Assert.Equal("Unit", labels.Single(l => l.Key.Name == "SMU1").Value);
        }

        [Fact]
        public void EachModelListsItsOwnClassicTests()
        {
            // Setup types are listed in catalog order for each model, so a change in either the
            // count or the order fails the test.
            var expected = new Dictionary<SpaModel, Type[]>
            {
                { SpaModel.A1505, new[] { typeof(IvSweepTestSetup), typeof(MultiChannelIvSweepTestSetup), typeof(IvListSweepTestSetup), typeof(IvtSamplingTestSetup), typeof(CvSweepTestSetup), typeof(VersatileTestSetup) } },
                { SpaModel.Ag415xC, new[] { typeof(Pt.Ag415xC.IvSweepTestSetup), typeof(Pt.Ag415xC.IvtSamplingTestSetup), typeof(MatrixTestSetup) } },
                { SpaModel.AgE5270B, new[] { typeof(Pt.AgE5270B.IvSweepTestSetup), typeof(Pt.AgE5270B.MultiChannelIvSweepTestSetup), typeof(Pt.AgE5270B.IvListSweepTestSetup), typeof(MatrixTestSetup) } },
                { SpaModel.AgB2900A, new[] { typeof(Pt.AgB2900A.IvSweepTestSetup), typeof(Pt.AgB2900A.MultiChannelIvSweepTestSetup), typeof(Pt.AgB2900A.IvListSweepTestSetup), typeof(Pt.AgB2900A.IvtSamplingTestSetup), typeof(MatrixTestSetup) } },
            };
            // The default model's first provider is kept so that it can be offered later to a
            // bench built for another model.
            PrimitiveTestProvider b1500 = Bench.Fixtures.PrimitiveTest.Catalog[0];
            Assert.Equal(8, Bench.Fixtures.PrimitiveTest.Catalog.Count);

            foreach (var model in expected)
            {
                Reopen(model.Key);
                PrimitiveTestSetupFixture primitive = Bench.Fixtures.PrimitiveTest;
                // A setup is created from each provider in turn, and its runtime type is compared
                // with the expected type at the same index.
                Type[] types = Enumerable.Range(0, primitive.Catalog.Count).Select(i => primitive.Catalog[i].CreateSetup().GetType()).ToArray();
                Assert.Equal(model.Value, types);
                primitive.SetUp(primitive.Catalog[0]);
                Assert.IsType(model.Value[0], primitive.Setup);
            }
            // After the loop the bench belongs to one of the other models, and setting up a
            // provider taken from the default model's catalog throws.
            Assert.Throws<ArgumentException>(() => Bench.Fixtures.PrimitiveTest.SetUp((Pt.ServiceInterface.IPrimitiveTestDescriptor)b1500));
        }

        [Fact]
        public void TracerIterationRunsOnceAndStoresTheTrace()
        {
            Bench.Fixtures.Working = Tracer;
            Bench.Console.Iteration.MaxCount = 3;
            int records = 0;
            // Counting SetupRecorded shows how many records the iteration produced, even though
            // MaxCount is 3.
            Tracer.SetupRecorded += (sender, args) => records++;

            Console.StartIteration();
            AnswerUntilIdling();

            Assert.Equal(1, records);
            Assert.Equal("IvTracer", Console.LastRecord.LeafTestSetup);
            // The fixture's Analysis is the very trace object the tracer setup tracks, not a copy.
            Assert.Same(((TracerTestSetup)Tracer.Setup).QueryTrackedTrace(), Tracer.Analysis);
            Assert.NotNull(Tracer.Analysis);

            // A recalled tracer record switches the tracer fixture to its setup and restarts the count.
            object run = Tracer.Setup;
            // Making the primitive fixture the working one first shows that Recall itself picks
            // the fixture from the record.
            Bench.Fixtures.Working = Bench.Fixtures.PrimitiveTest;
            Bench.Recall(Console.LastRecord);
            Assert.Same(Tracer, Bench.Fixtures.Working);
            Assert.NotSame(run, Tracer.Setup);
            Assert.Equal(0, Console.Iteration.Count);
        }

        [Fact]
        public void TemplatesOfTheModelFolderAreListedAndApplied()
        {
            // Templates sit under the model's folder in the user configuration area, one subfolder
            // per category. Each subfolder name becomes a map key, and each .xts file name without
            // its extension becomes one of that key's values.
            string root = Path.Combine(ConfigurationDirectory.GetUserConfigDirectoryBase(), "Templates", "TracerTestSetup", "B1500A");
            Directory.CreateDirectory(Path.Combine(root, "Power"));
            try
            {
                Tracer.Setup.Title = "Breakdown";
                // The exported package stream is written as a template file, and the bench is
                // reopened before the listing is read.
                PackageTransporter package = Tracer.ExportSetup();
                using (FileStream file = File.Create(Path.Combine(root, "Power", "Breakdown.xts")))
                {
                    package.Stream.CopyTo(file);
                }
                Provider.CloseTestBench();
                Bench = (TestBench)Provider.CreateTestBench();
                ITracerTestSetupFixture tracer = ((ITestBench)Bench).Fixtures.TracerTest;

                KeyValuePair<string, IList<string>> map = tracer.QueryConfigurationMaps().Single();
                Assert.Equal("Power", map.Key);
                Assert.Equal(new[] { "Breakdown" }, map.Value);
                // The new bench's tracer setup does not carry the exported title, so the title
                // seen after ApplyConfiguration comes from the file.
                Assert.NotEqual("Breakdown", Tracer.Setup.Title);
                Assert.True(tracer.ApplyConfiguration(new KeyValuePair<string, string>("Power", "Breakdown")));
                Assert.Equal("Breakdown", Tracer.Setup.Title);
                // A name that is not in the folder makes ApplyConfiguration return false instead
                // of throwing.
                Assert.False(tracer.ApplyConfiguration(new KeyValuePair<string, string>("Power", "Missing")));
            }
            finally
            {
                // The finally block removes the whole tree created here, so later tests list no
                // stray templates.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void GraphTraitsAreStoredAndRecalled()
        {
            ITracerTestSetupFixture tracer = ((ITestBench)Bench).Fixtures.TracerTest;
            byte[] traits = { 1, 2, 3 };
            tracer.StoreGraphicTraits(traits);
            Provider.CloseTestBench();
            Bench = (TestBench)Provider.CreateTestBench();

            Assert.Equal(traits, ((ITestBench)Bench).Fixtures.TracerTest.RecallGraphicTraits());
            // The stored bytes also come back as the default instance of the SerializableTraits
            // module, so they are kept as that module's default.
            Assert.Equal(traits, ((SerializableTraits)FunctionModule.CreateDefaultModuleInstance(typeof(SerializableTraits))).GraphicTraits);
        }
    }
}
