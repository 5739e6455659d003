/*
 * Checks that closing the bench through TestBenchProvider and opening it again keeps its module
 * settings and ends its threads. One test changes an option, the iteration limit and the thermo
 * triggers, closes the bench, and finds them in a new bench instance. The other test cycles the
 * bench five times and waits for the process thread count to settle.
 */
using System.Diagnostics;

using Agilent.B1500.Test.Bench.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 1: opening and closing the bench, with its modules recalled and saved.
    /// </summary>
    public class BenchProviderTests : BenchFixture
    {
        [Fact]
        public void ClosedBenchKeepsItsModulesForTheNextOpening()
        {
            ITestBench bench = Bench;
            Assert.Equal(States.Idling, bench.Console.State);

            // Flipping the current value makes the check meaningful whatever the default is.
            bench.Options.TracerTestOptions.TransformToFixedRange = !bench.Options.TracerTestOptions.TransformToFixedRange;
            bool transform = bench.Options.TracerTestOptions.TransformToFixedRange;
            bench.Console.Iteration.MaxCount = 7;
            bench.Console.ThermoTriggerList.ThermoTriggers.Add(new ThermoTrigger());
            Provider.CloseTestBench();

            ITestBench reopened = Provider.CreateTestBench();
            // The reopened bench is a new object, so the settings read from it must have been
            // saved and recalled.
            Assert.NotSame(bench, reopened);
            Assert.Equal(States.Idling, reopened.Console.State);
            Assert.Equal(transform, reopened.Options.TracerTestOptions.TransformToFixedRange);
            Assert.Equal(7, reopened.Console.Iteration.MaxCount);
            Assert.Single(reopened.Console.ThermoTriggerList.ThermoTriggers);
        }

        [Fact]
        public void ClosedBenchEndsTheThreadsItStarted()
        {
            int before = Process.GetCurrentProcess().Threads.Count;
            // If each of the five closed benches kept its three threads, the count would rise by
            // 15. The bound of before + 5 allows a few unrelated threads but not that rise.
            for (int i = 0; i < 5; i++)
            {
                Provider.CloseTestBench();
                Bench = (TestBench)Provider.CreateTestBench();
            }
            // Each bench starts the console's two workers and the application fixture's prefetch thread.
            WaitFor(() => Process.GetCurrentProcess().Threads.Count < before + 5, "the closed benches' threads to end");
        }
    }
}
