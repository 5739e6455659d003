/*
 * Tests counted iteration, external helper programs and free-run record control on a bench
 * prepared with a classic primitive test. Each pass raises SetupRecorded, and its record is
 * collected in records. The tests drive passes by answering data blocks through the console's
 * DataReadyAsserter and DataReadySyncer handles. Helper programs are shell scripts written into a
 * per-test temporary folder, which Dispose deletes along with restoring the recording and
 * preserving switches.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 3: iteration (counted passes, helper programs, free-run) and job 9: free-run record control.
    /// </summary>
    public class IterationTests : BenchFixture
    {
        /// <summary>
        /// Filled in pass order by the SetupRecorded handler. Tests clear it between stages.
        /// </summary>
        private readonly List<TestRecord> records = new List<TestRecord>();
        /// <summary>
        /// A random name keeps the helper scripts and marker files of each test instance apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bench-tests", Path.GetRandomFileName());

        public IterationTests()
        {
            Bench.Fixtures.SetupRecorded += (sender, e) => records.Add(e.Record);
            SetUpClassicTest();
        }

        /// <summary>
        /// The free-run test turns Recording off, so both switches are restored for the tests that
        /// follow.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            TestResultManager.Setup.Recording = true;
            TestResultManager.Setup.Preserving = true;
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void IterationRunsMaxCountPassesAndRecordsEach()
        {
            // Three passes give three records with IterationIndex 1, 2 and 3, and the third
            // becomes the console's LastRecord.
            Console.Iteration.MaxCount = 3;
            Console.StartIteration();

            Assert.Equal(3, AnswerUntilIdling());
            Assert.Null(Console.RuntimeException);
            Assert.Equal(new[] { 1, 2, 3 }, records.Select(r => r.IterationIndex));
            Assert.Same(records[2], Console.LastRecord);
        }

        [Fact]
        public void HelperRepliesSetThePassTargetAndBreakTheIteration()
        {
            string helper = WriteHelper();
            IIterationFramework iteration = Console.Iteration;
            iteration.MaxCount = 3;
            iteration.BreakingOnResponse = true;
            iteration.TargetingOnResponse = true;
            iteration.Preprocessor.Path = helper;
            // With the default helper body, "A1 false" replies with target A1 and no break. "B2
            // true" replies with target B2 and a break, so the postprocessor ends the iteration
            // after the first pass.
            iteration.Preprocessor.Arguments = "A1 false";
            iteration.Postprocessor.Path = helper;
            iteration.Postprocessor.Arguments = "B2 true";

            // The preprocessor's target goes to the pass's record; the postprocessor's one-line
            // reply, a Break right after a Target, ends the iteration after that pass.
            Console.StartIteration();
            Assert.Equal(1, AnswerUntilIdling());
            Assert.Null(Console.RuntimeException);
            Assert.StartsWith("A1", Assert.Single(records).TestTarget);
            Assert.Equal("B2", iteration.Target);

            // A preprocessor's Break stops the iteration before the pass.
            records.Clear();
            // With the postprocessor path emptied, only the preprocessor runs. Its Break now stops
            // the iteration before any pass, so nothing is recorded.
            iteration.Postprocessor.Path = string.Empty;
            iteration.Preprocessor.Arguments = "A1 true";
            Console.StartIteration();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.Empty(records);

            // A helper that cannot be started ends the iteration with its error.
            iteration.Preprocessor.Path = Path.Combine(folder, "missing");
            Console.StartIteration();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.IsType<IterationExecutableInvocationException>(Console.RuntimeException);
        }

        [Fact]
        public void CountRulesDecideWhenTheIterationStops()
        {
            IIterationFramework iteration = Console.Iteration;
            // With BreakingOnCount off, MaxCount 1 does not stop the iteration. It keeps going
            // through three answered blocks until BreakIteration.
            iteration.MaxCount = 1;
            iteration.BreakingOnCount = false;
            Console.StartIteration();
            Answer(3);
            Console.BreakIteration();
            AnswerUntilIdling();
            int passes = records.Count;
            Assert.True(passes >= 3, "the iteration stopped on its count");

            // Without the reset on start, the count goes on from the last iteration.
            records.Clear();
            iteration.BreakingOnCount = true;
            // Example: if the first stage ran 4 passes, MaxCount becomes 6. Without a reset the
            // count resumes at 4, so exactly two passes follow, indexed 5 and 6.
            iteration.ResetCountOnStart = false;
            iteration.MaxCount = passes + 2;
            Console.StartIteration();
            Assert.Equal(2, AnswerUntilIdling());
            Assert.Equal(new[] { passes + 1, passes + 2 }, records.Select(r => r.IterationIndex));
        }

        [Fact]
        public void FreeRunIteratesUntilBreakAndSavesTheLastResultOnRequest()
        {
            // Recording is off, so passes keep no LastRecord, and the data of the last pass is
            // only held as secured.
            TestResultManager.Setup.Recording = false;
            IFreeRunControl freeRun = Console.FreeRunControl;
            Assert.True(freeRun.FreeRunning);
            Console.Iteration.MaxCount = 1;

            Console.StartIteration();
            Answer(3);
            // The console is waited on until free-run signals DataSecured before breaking, so
            // secured data exists for SaveLastData below.
            Assert.True(freeRun.DataSecured.WaitOne(Timeout));
            Console.BreakIteration();
            AnswerUntilIdling();
            Assert.True(records.Count >= 3, "free-run stopped on the count");
            Assert.Null(Console.LastRecord);
            Assert.True(freeRun.TestDataSecured());

            // SaveLastData records the secured pass and then clears it. Both events are signalled,
            // Recording stays off, and the saved record gets a stored result.
            freeRun.SaveLastData();
            Assert.True(freeRun.DataRecorded.WaitOne(0));
            Assert.True(freeRun.DataCleared.WaitOne(0));
            Assert.False(freeRun.TestDataSecured());
            Assert.False(TestResultManager.Setup.Recording);
            Assert.NotNull(Console.LastRecord);
            Assert.NotNull(Bench.Records.QueryResult(Console.LastRecord));
        }

        [Fact]
        public void FreeRunSwitchDecidesWhetherIterationRecordsArePreserved()
        {
            Console.Iteration.MaxCount = 2;
            // With free-run on, only the newest record keeps its result. After TurnOff, every
            // record in the iteration keeps its result.
            Console.FreeRunControl.TurnOn();
            Console.StartIteration();
            Assert.Equal(2, AnswerUntilIdling());
            Assert.Null(Bench.Records.QueryResult(records[0]));
            Assert.NotNull(Bench.Records.QueryResult(records[1]));

            records.Clear();
            Console.FreeRunControl.TurnOff();
            Console.StartIteration();
            Assert.Equal(2, AnswerUntilIdling());
            Assert.All(records, r => Assert.NotNull(Bench.Records.QueryResult(r)));
        }

        [Fact]
        public void AbortWaitsForTheAbortProcessorAndASecondAbortKillsAHelperThatKeepsRunning()
        {
            // An abort during a pass runs the abort processor to its end, however long it takes.
            string cleaned = Path.Combine(folder, "cleaned");
            Console.Iteration.MaxCount = 1;
            // The script discards its output, sleeps half a second and then touches the marker.
            // The marker exists afterwards only if the abort waited for the script to finish.
            Console.Iteration.Abortprocessor.Path = WriteHelper("exec >/dev/null\nsleep 0.5\ntouch " + cleaned);
            Console.StartIteration();
            // Waiting for the first data block makes the abort land inside a pass. Setting the
            // syncer afterwards releases that pass.
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
            Console.Abort();
            Console.DataReadySyncer.Set();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.IsType<IterationAbortedException>(Console.RuntimeException);
            Assert.True(File.Exists(cleaned), "the abort processor was killed");
            // The abort processor is cleared so the second stage's abort does not run it.
            Console.Iteration.Abortprocessor.Path = string.Empty;

            // A helper that keeps running is killed only by a second abort.
            string started = Path.Combine(folder, "started");
            // The helper touches its marker and then replaces itself with a 30-second sleep. This
            // keeps the preprocessor running while the test aborts.
            Console.Iteration.Preprocessor.Path = WriteHelper("touch " + started + "\nexec sleep 30");
            Console.StartIteration();
            WaitFor(() => File.Exists(started), "the helper to start");

            Console.Abort();
            // The console is checked after a short pause. The first abort leaves it in Aborting
            // while the helper still runs, and only the second abort ends the iteration.
            Thread.Sleep(300);
            Assert.Equal(States.Aborting, Console.State);
            Console.Abort();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.IsType<IterationAbortedException>(Console.RuntimeException);
        }

        /// <summary>
        /// For each block, the test waits for the console to announce data and then releases it,
        /// failing if none arrives within Timeout.
        /// </summary>
        private void Answer(int blocks)
        {
            for (int i = 0; i < blocks; i++)
            {
                Assert.True(Console.DataReadyAsserter.WaitOne(Timeout), "no data block");
                Console.DataReadySyncer.Set();
            }
        }

        /// <summary>
        /// A helper program that by default prints the reply on one line: its target and break
        /// flag are the two arguments.
        /// </summary>
        private string WriteHelper(string body = "echo \"<Response><Target>$1</Target><Break>$2</Break></Response>\"")
        {
            // Each call overwrites the same helper.sh in the test folder. The file is made
            // executable through chmod so that it can be started directly as a program.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "helper.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }
    }
}
