using System;
using System.IO;
using System.Threading;

using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Library;
using Agilent.B1500.Test.Bench;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Xunit;

// The bench and the stand-in host keep process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Plays the host program: each test gets a fresh library folder, the stand-in analyzer's
    /// defaults and a bench opened through TestBenchProvider, which is closed afterwards.
    /// </summary>
    public abstract class BenchFixture : IDisposable
    {
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        protected readonly TestBenchProvider Provider = new TestBenchProvider();
        protected TestBench Bench;

        protected BenchFixture()
        {
            LibraryManager.StoreDirectory = Path.Combine(Path.GetTempPath(), "bench-tests", Guid.NewGuid().ToString("N"));
            StandIn.Model = SpaModel.Agb1500;
            StandIn.Online = true;
            StandIn.Temperatures = new double[] { 25.0, 25.0 };
            Cuio.Error = null;
            Bench = (TestBench)Provider.CreateTestBench();
        }

        public virtual void Dispose()
        {
            Provider.CloseTestBench();
            Cuio.Error = null;
            Standby.InOperation = false;
            External.Active = false;
        }

        protected static Cuio Cuio
        {
            get { return ((SetupContext)GlobalContext.Context).Cuio; }
        }

        protected static StandbyChannelControl Standby
        {
            get { return (StandbyChannelControl)ConfigurationManager.Configuration.GetStandbyChannelControl(); }
        }

        protected static ExternalResourceControlCollection External
        {
            get { return (ExternalResourceControlCollection)ConfigurationManager.Configuration.GetExternalResourceControl(); }
        }

        protected static PortControl Ports
        {
            get { return (PortControl)ConfigurationManager.Configuration.GetPortControl(); }
        }

        protected IConsole Console
        {
            get { return Bench.Console; }
        }

        /// <summary>
        /// Makes the first classic test of the working model the working setup.
        /// </summary>
        protected PrimitiveTestSetupFixture SetUpClassicTest()
        {
            PrimitiveTestSetupFixture primitive = Bench.Fixtures.PrimitiveTest;
            primitive.SetUp(primitive.Catalog[0]);
            Bench.Fixtures.Working = primitive;
            return primitive;
        }

        /// <summary>
        /// Answers each data block as the host does until the console is idle again, reporting
        /// its export too when exporting; returns the number of blocks answered.
        /// </summary>
        protected int AnswerUntilIdling(bool exporting = false)
        {
            int blocks = 0;
            DateTime limit = DateTime.Now + Timeout;
            while (Console.State != States.Idling)
            {
                Assert.True(DateTime.Now < limit, "the console did not return to Idling");
                if (Console.DataReadyAsserter.WaitOne(TimeSpan.FromMilliseconds(20)))
                {
                    blocks++;
                    Console.DataReadySyncer.Set();
                    if (exporting)
                    {
                        Console.ExportFileExecuted();
                    }
                }
            }
            return blocks;
        }

        protected static void WaitFor(Func<bool> condition, string what)
        {
            DateTime limit = DateTime.Now + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.Now < limit, "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }
    }
}
