/*
 * Publishes an idle or busy state through the two named system events from StaConsoleStatusEvents,
 * so other processes can observe it. When the state returns to idle, it also polls two further
 * named events and may wait up to ten seconds on one of them.
 */
using System;
using Agilent.B1500.Test.Bench.ServiceInterface;
using System.Threading;
using System.Runtime.Remoting.Channels;

namespace Agilent.B1500.Test.Bench {
   public class StaConsoleStatus : IDisposable {
      EventWaitHandle staConsoleIdling;
      EventWaitHandle staConsoleBusy;

      readonly string WaitForCompletionEventName = "StaConsoleWaitForCompletion";
      readonly string ExecutionCompletedEventName = "StaConsoleExecutionCompleted";
      readonly TimeSpan timeout = TimeSpan.FromSeconds(10);

      public StaConsoleStatus() {
         // initialState applies only when the event is newly created, so the Reset and Set below
         // force the idle state even when another process already holds these names.
         staConsoleIdling = new EventWaitHandle(false, StaConsoleStatusEvents.EventMode, StaConsoleStatusEvents.IdlingEventName);
         staConsoleBusy = new EventWaitHandle(false, StaConsoleStatusEvents.EventMode, StaConsoleStatusEvents.BusyEventName);

         staConsoleBusy.Reset();
         staConsoleIdling.Set();
      }

      public void Dispose() {
         staConsoleIdling.Close();
         staConsoleBusy.Close();
      }

      public void SetIdling() {
         // Busy is cleared before idle is set, and SetBusy does the reverse, so these calls never
         // leave both events signaled.
         staConsoleBusy.Reset();
         staConsoleIdling.Set();
         WaitForCompletion();
      }

      public void SetBusy() {
         staConsoleIdling.Reset();
         staConsoleBusy.Set();
      }

      void WaitForCompletion() {
         bool created = true;
         using (EventWaitHandle notifyWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset, WaitForCompletionEventName, out created)) {
            // created is false only if another process already holds the event, and a zero timeout
            // merely polls it. If this call creates either event, nothing waits, and the ignored
            // WaitOne result means a timeout simply returns.
            if (!created && notifyWaitHandle.WaitOne(TimeSpan.Zero, false)) {
               using (EventWaitHandle completionWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset, ExecutionCompletedEventName, out created)) {
                  if (!created) {
                     completionWaitHandle.WaitOne(timeout, false);
                  }
               }
            }
         }
      }

   }
}
