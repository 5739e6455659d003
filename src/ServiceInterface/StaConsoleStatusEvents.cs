using System.Threading;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// Named system events through which the console publishes idle or busy to other processes.
    /// </summary>
    public static class StaConsoleStatusEvents
    {
        public const EventResetMode EventMode = EventResetMode.ManualReset;
        public const string IdlingEventName = "StaConsoleIdling";
        public const string BusyEventName = "StaConsoleBusy";
    }
}
