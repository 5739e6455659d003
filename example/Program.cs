using System;
using System.Threading;

using Agilent.B1500.Test.Bench;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;

namespace Example
{
    /// <summary>
    /// Plays the host program's part: opens the bench, runs the first classic test of the working
    /// model once, iterates it, prints each record, closes the bench and ends the process.
    /// Usage: Example.exe TARGET PASSES
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            TestBench bench = (TestBench)new TestBenchProvider().CreateTestBench();
            bench.TargetTag = args.Length > 0 ? args[0] : string.Empty;

            PrimitiveTestSetupFixture primitive = bench.Fixtures.PrimitiveTest;
            primitive.SetUp(primitive.Catalog[0]);
            bench.Fixtures.Working = primitive;

            IConsole console = bench.Console;
            console.Run();
            WaitForIdling(console);
            if (console.RuntimeException != null)
            {
                System.Console.WriteLine("error: {0}", console.RuntimeException.Message);
            }
            else
            {
                Print(console.LastRecord);
            }

            bench.Fixtures.SetupRecorded += delegate(object sender, TestRecord.EventArgs e)
            {
                Print(e.Record);
            };

            console.Iteration.ResetCountOnStart = true;
            console.Iteration.BreakingOnCount = true;
            console.Iteration.MaxCount = args.Length > 1 ? int.Parse(args[1]) : 1;
            console.StartIteration();
            WaitForIdling(console);
            if (console.RuntimeException != null)
            {
                System.Console.WriteLine("error: {0}", console.RuntimeException.Message);
            }

            new TestBenchProvider().CloseTestBench();
            return 0;
        }

        /// <summary>
        /// Answers each data block as the host does, until the console is idle again.
        /// </summary>
        private static void WaitForIdling(IConsole console)
        {
            while (console.State != States.Idling)
            {
                if (console.DataReadyAsserter.WaitOne(TimeSpan.FromMilliseconds(50)))
                {
                    console.DataReadySyncer.Set();
                }
            }
        }

        private static void Print(ITestRecord record)
        {
            System.Console.WriteLine("record: target {0}, iteration {1}, time {2:yyyy-MM-dd HH:mm:ss}",
                                     record.TestTarget, record.IterationIndex, record.RecordTime);
        }
    }
}
