using System;
using System.Threading;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// Iteration settings: helper programs around each pass, count limits and the waiter.
    /// </summary>
    public interface IIterationFramework
    {
        IIterationExecutable Initializer { get; }
        IIterationExecutable Finalizer { get; }
        IIterationExecutable Preprocessor { get; }
        IIterationExecutable Postprocessor { get; }
        IIterationExecutable Abortprocessor { get; }

        int Count { get; set; }
        AutoResetEvent Counted { get; }
        int MaxCount { get; set; }
        bool BreakingOnCount { get; set; }
        bool BreakingOnResponse { get; set; }
        bool TargetingOnResponse { get; set; }
        bool ResetCountOnStart { get; set; }
        string DeviceIDSupplement { get; set; }
        string Remarks { get; set; }
        string Target { get; set; }

        bool WaiterAvailable { get; }
        bool WaiterEnabled { get; set; }
        IIterationWaiter Waiter { get; set; }
    }

    /// <summary>
    /// A helper program; an empty Path means none.
    /// </summary>
    public interface IIterationExecutable
    {
        string Path { get; set; }
        string Arguments { get; set; }
    }

    /// <summary>
    /// Decides before each pass whether the test method runs.
    /// </summary>
    public interface IIterationWaiter
    {
        AutoResetEvent StateChanged { get; }
        int WaitIndex { get; }
        IterationWaiter.State State { get; }
        TimeSpan Remain { get; }

        void Reset();
        IterationWaiter.Action Waiting();
        void Break();
        void Abort();
    }

    public static class IterationWaiter
    {
        public enum State
        {
            Idle,
            BeforeInterlock,
            AfterInterlock
        }

        /// <summary>
        /// Trig runs the method, Nop skips it, End skips it and ends the iteration after the pass.
        /// The iteration framework names Trig and End by what they do to the method.
        /// </summary>
        public enum Action
        {
            Trig,
            Nop,
            End,
            Method = Trig,
            BreakMethod = End
        }
    }
}
