namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// Entry point the host program loads: creates, hands out and closes the test bench.
    /// </summary>
    public interface ITestBenchServiceProvider
    {
        ITestBench TestBench { get; }

        ITestBench CreateTestBench();
        void CloseTestBench();
    }
}
