using System.Collections.Generic;
using System.Linq;

using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 17: preset tests over the on-hand list: A (not subjected), B (twice) and C (once).
    /// </summary>
    public class PresetTests : BenchFixture
    {
        private readonly List<TestRecord> records = new List<TestRecord>();
        private readonly IPresetTestSetupFixture preset;

        public PresetTests()
        {
            Bench.Fixtures.SetupRecorded += (sender, e) => records.Add(e.Record);
            Add("A", false, 1);
            Add("B", true, 2);
            Add("C", true, 1);
            preset = Bench.Fixtures.PresetTest;
            ((ITestSetupFixtureSet)Bench.Fixtures).Working = preset;
        }

        private IEnumerable<string> Leaves
        {
            get { return records.Select(r => r.LeafTestSetup); }
        }

        [Fact]
        public void PresetRunsTheChosenSetupOnceOrEverySubjectedSetupItsRepeatCount()
        {
            Assert.True(preset.SetUp("C"));
            Console.Run();
            Assert.Equal(1, AnswerUntilIdling());
            Assert.Equal(new[] { "C" }, Leaves);

            // A key holds for one pass, so an iteration with export chooses again while the
            // iteration waits for the export; each notice reaches the iteration.
            records.Clear();
            Console.AutoExcelExportEnabled = true;
            Assert.True(preset.SetUp("C"));
            Console.Iteration.MaxCount = 2;
            Console.StartIteration();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
            Console.DataReadySyncer.Set();
            WaitFor(() => Console.Iteration.Count == 1, "the first pass");
            Assert.True(preset.SetUp("B"));
            Console.ExportFileExecuted();
            Assert.Equal(1, AnswerUntilIdling(true));
            Assert.Null(Console.RuntimeException);
            Assert.Equal(new[] { "C", "B" }, Leaves);

            records.Clear();
            Console.Run();
            Assert.Equal(3, AnswerUntilIdling(true));
            Assert.Null(Console.RuntimeException);
            Assert.Equal(new[] { "B", "B", "C" }, Leaves);
        }

        [Fact]
        public void UnknownKeyUnrecordedItemAndAbortShapeThePresetRun()
        {
            // An unknown key chooses nothing, so the run takes every subjected setup; an item
            // that is not recording runs without a record.
            Assert.False(preset.SetUp("missing"));
            Bench.OnhandSetups.Items[2].Recording = false;
            Console.Run();
            Assert.Equal(3, AnswerUntilIdling());
            Assert.Equal(new[] { "B", "B" }, Leaves);

            // An abort during the first run ends the whole sequence.
            records.Clear();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
            Console.Abort();
            Console.DataReadySyncer.Set();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.Empty(records);
        }

        private void Add(string name, bool subjected, int repeat)
        {
            PrimitiveTestSetup setup = Bench.Fixtures.PrimitiveTest.Catalog[0].CreateSetup();
            setup.Title = name;
            Bench.OnhandSetups.EffectiveList.Sequence.Add(new TestSetupSequenceItem(setup, subjected) { TestRepeatCount = repeat });
        }
    }
}
