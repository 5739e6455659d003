/*
 * Tests recalling and storing records, analyses and on-hand setups through the bench, and the
 * target tag and UI command relay. Each test starts from a classic primitive setup made by
 * SetUpClassicTest. Most tests run it once so that a record exists. They then change the setup and
 * check that recall brings back the recorded values.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 10: recall and store of records and on-hand setups; job 11: target tag and UI command relay.
    /// </summary>
    public class RecordTests : BenchFixture
    {
        /// <summary>
        /// The primitive fixture that the constructor sets up and that every test edits and runs.
        /// </summary>
        private readonly PrimitiveTestSetupFixture primitive;

        public RecordTests()
        {
            primitive = SetUpClassicTest();
        }

        [Fact]
        public void RecalledRecordGivesItsSetupBackToTheFixtureThatTakesIt()
        {
            ITestBench bench = Bench;
            // The run records Vstart "1". Changing it to "2" and moving Working away lets the
            // recall show that it restores both the recorded value and the fixture.
            primitive.Setup.Parameters["Vstart"] = "1";
            Console.Run();
            AnswerUntilIdling();
            ITestRecord record = Console.LastRecord;
            primitive.Setup.Parameters["Vstart"] = "2";
            Bench.Fixtures.Working = Bench.Fixtures.ApplicationTest;

            bench.Recall(record);

            Assert.Same(primitive, Bench.Fixtures.Working);
            Assert.Equal("1", primitive.Setup.Parameters["Vstart"]);
            Assert.Equal(record.ToString(), primitive.Analysis.Setup.Title);
        }

        [Fact]
        public void StoredAnalysisChangesTheRecordThatRecallAnalysisAnnotates()
        {
            // The target tag set before the run becomes the record's TestTarget, which
            // RecallAnalysis copies into the suite's DeviceID.
            Bench.TargetTag = "A1";
            Console.Run();
            AnswerUntilIdling();
            ITestRecord record = Console.LastRecord;

            AnalysisSuite suite = (AnalysisSuite)Bench.RecallAnalysis(new[] { record })[0];
            Assert.Equal(record.ToString(), suite.Setup.Title);
            Assert.Equal(record.TestTarget, suite.Setup.DeviceID);
            Assert.Equal(record.RecordTime, suite.Setup.RecordTime);
            Assert.Equal(record.IterationIndex, suite.Setup.IterationCount);
            // FindTestRecord maps the recalled suite back to the record with the same key.
            Assert.Equal(((TestRecord)record).Key, ((TestRecord)Bench.FindTestRecord(suite)).Key);

            primitive.Setup.Parameters["Vstart"] = "2";
            // After StoreAnalysis, recalling the record gives Vstart "2", the value set just
            // before storing, instead of the "1" it was run with.
            Bench.StoreAnalysis(suite);
            ITestSetup[] setups;
            Bench.RecallAnalysis(new[] { record }, out setups);
            Assert.Equal("2", ((TestSetup)setups[0]).Parameters["Vstart"]);
        }

        [Fact]
        public void OnhandSetupsAreStoredByProfileNameSavedAndRecalledOnlyFromTheList()
        {
            primitive.Setup.Parameters["Vstart"] = "1";
            // Storing twice under the same profile name replaces the item instead of adding one,
            // so only the Vstart "2" version remains.
            Bench.StoreAsOnhandSetup();
            primitive.Setup.Parameters["Vstart"] = "2";
            Bench.StoreAsOnhandSetup();
            Assert.Equal("2", Assert.Single(Bench.OnhandSetups.Items).Setup.Parameters["Vstart"]);

            // Dropped from memory, the list is read back from the library as saved.
            OnhandSetupManager.Reset();
            TestSetupSequenceItem saved = Assert.Single(Bench.OnhandSetups.Items);
            primitive.Setup.Parameters["Vstart"] = "3";
            // Recalling the saved item overwrites the live Vstart "3" with the stored "2". An item
            // that is not in the list throws MissingOnhandSetupException.
            Bench.Recall(saved);
            Assert.Equal("2", Bench.Fixtures.PrimitiveTest.Setup.Parameters["Vstart"]);
            Assert.Throws<MissingOnhandSetupException>(() => Bench.Recall(new TestSetupSequenceItem(primitive.Setup, true)));

            // The matrix preset stores through the bench and checks names against the list.
            MatrixManipulation matrix = Bench.Fixtures.MatrixManipulationService;
            PrimitiveTestSetup preset = primitive.Catalog[0].CreateSetup();
            preset.Title = "M1";
            // M1 is a new name, so the uniqueness check passes and storing adds a second list
            // item. A twin titled M1 is then refused.
            matrix.AssertUniqueness(preset);
            matrix.StoreTestSetup(preset);
            Assert.Equal(2, Bench.OnhandSetups.Items.Count);
            PrimitiveTestSetup twin = primitive.Catalog[0].CreateSetup();
            twin.Title = "M1";
            Assert.ThrowsAny<Exception>(() => matrix.AssertUniqueness(twin));
        }

        [Fact]
        public void TargetTagIsTrimmedAndSignalledAndUICommandWaitsForTheHost()
        {
            ITestBench bench = Bench;
            bench.TargetTag = "  A1 ";
            Assert.Equal("A1", bench.TargetTag);
            // The value is trimmed of surrounding spaces before it is kept, and TargetTagChanged
            // is already set when the setter returns.
            Assert.True(bench.TargetTagChanged.WaitOne(0));

            UIControlCommands seen = UIControlCommands.None;
            // This thread plays the host: it waits for the request, reads the command, holds for
            // 300 ms and then releases the poster.
            Thread host = new Thread(() =>
            {
                if (bench.UIControlRequestedAsserter.WaitOne(Timeout))
                {
                    seen = bench.UIControlCommand;
                    Thread.Sleep(300);
                    bench.UIControlRequestedSyncer.Set();
                }
            });
            host.Start();
            Stopwatch watch = Stopwatch.StartNew();
            bench.PostUICommand(UIControlCommands.StartIteration);
            watch.Stop();
            host.Join();
            Assert.Equal(UIControlCommands.StartIteration, seen);
            // At least 250 ms elapsing shows that PostUICommand blocked until the host thread set
            // the syncer.
            Assert.InRange(watch.ElapsedMilliseconds, 250, 10000);
        }
    }
}
