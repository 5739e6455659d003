/*
 * Exposes the static TestBenchManager bench to remote clients; creating resets then syncs, so the
 * bench is rebuilt from stored modules, and closing syncs first so loaded modules are saved before
 * the reset.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Bench.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public class TestBenchProvider : AutoMarshalByRefObject, ITestBenchServiceProvider
    {
        public ITestBench TestBench
        {
            get { return TestBenchManager.Bench; }
        }

        public ITestBench CreateTestBench()
        {
            TestBenchManager.Reset();
            TestBenchManager.Sync();
            return TestBenchManager.Bench;
        }

        public void CloseTestBench()
        {
            TestBenchManager.Sync();
            TestBenchManager.Reset();
        }
    }
}
