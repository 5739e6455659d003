/*
 * Drives the console against StandIn in two test classes. ConsoleTests covers single runs, run-on,
 * iterations, abort, the handshakes and the named busy/idle events. ConsoleSupervisionTests covers
 * debug mode and instrument errors raised through Cuio. In the handshake the console sets
 * DataReadyAsserter for each data block and waits until the test sets DataReadySyncer; with an
 * auto export on, it then waits for ExportFileExecuted before the next pass. Outcomes are read
 * from Console.State, LastRecord and RuntimeException, and the error tests compare
 * Ports.IdleCount, External.Aborted and Standby.InOperation before and after.
 */
using System;
using System.Threading;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Jobs 2, 4, 6 and 8: single runs, abort, the data-ready and export handshakes, and busy/idle
    /// published through the named events.
    /// </summary>
    public class ConsoleTests : BenchFixture
    {
        /// <summary>
        /// This window both gives the console time to act and bounds the negative checks, which can
        /// only show that nothing happened within 300 ms.
        /// </summary>
        private static readonly TimeSpan Moment = TimeSpan.FromMilliseconds(300);

        [Fact]
        public void RunRecordsTargetTemperatureAndNextCountAndRenewsTheLinkageRunOnKeeps()
        {
            ITestBench bench = Bench;
            bench.TargetTag = "A1";
            SetUpClassicTest();
            bench.Console.Iteration.Count = 4;
            // The reading must show the 25.0 set in BenchFixture before it is captured, so that it
            // matches the text the run records.
            WaitFor(() => bench.Thermometer.TextizeTemperature().Contains("25.0"), "the thermometer reading");
            string temperature = bench.Thermometer.TextizeTemperature();

            bench.Console.Run();
            // State is already Busy when Run returns, so Run starts the work and returns before
            // the handshake.
            Assert.Equal(States.Busy, bench.Console.State);
            Assert.Equal(1, AnswerUntilIdling());
            TestRecord first = Assert.IsType<TestRecord>(bench.Console.LastRecord);
            // ExtraInfo is the target tag followed directly by the thermometer text, with no
            // separator.
            Assert.Equal("A1" + temperature, first.ExtraInfo);
            // The iteration count was set to 4, and the record carries the next index, 5.
            Assert.Equal(5, first.IterationIndex);

            bench.Console.RunOn();
            AnswerUntilIdling();
            TestRecord second = (TestRecord)bench.Console.LastRecord;
            Assert.NotEqual(first.Key, second.Key);
            // RunOn gives a new record key but keeps the previous run's linkage, while a plain
            // Run, checked below, starts a new linkage.
            Assert.Equal(first.RunLinkage, second.RunLinkage);

            bench.Console.Run();
            AnswerUntilIdling();
            Assert.NotEqual(first.RunLinkage, ((TestRecord)bench.Console.LastRecord).RunLinkage);
        }

        [Fact]
        public void RunIsRefusedOfflineAndWhileBusy()
        {
            SetUpClassicTest();
            StandIn.Online = false;
            try
            {
                // While StandIn.Online is false, Run throws and the console stays Idling; the
                // finally block brings the analyzer back online even if the check fails.
                Assert.Throws<OfflineOperationException>(() => Console.Run());
                Assert.Equal(States.Idling, Console.State);
            }
            finally
            {
                StandIn.Online = true;
            }

            Console.Run();
            // While the first run is busy, every way of starting another run or debug mode throws,
            // and the first run still completes with one block and no runtime exception.
            Assert.Throws<InvalidOperationException>(() => Console.Run());
            Assert.Throws<InvalidOperationException>(() => Console.RunOn());
            Assert.Throws<InvalidOperationException>(() => Console.StartIteration());
            Assert.Throws<InvalidOperationException>(() => Console.AssertDebugMode());
            Assert.Equal(1, AnswerUntilIdling());
            Assert.Null(Console.RuntimeException);
        }

        [Fact]
        public void AbortInTheDataReadyHandshakeEndsTheRunWithoutRecord()
        {
            SetUpClassicTest();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));

            // Abort during the handshake moves the console to Aborting; the syncer still has to be
            // set before it can return to idle.
            Console.Abort();
            Assert.Equal(States.Aborting, Console.State);
            Console.DataReadySyncer.Set();
            // No further blocks arrive and no record is kept for the aborted run.
            Assert.Equal(0, AnswerUntilIdling());
            Assert.Null(Console.LastRecord);

            int aborted = External.Aborted.Count;
            // Each call appends one entry to External.Aborted, so the count rises by exactly one.
            Console.AbortComminucation();
            Assert.Equal(aborted + 1, External.Aborted.Count);
        }

        [Fact]
        public void AbortWhileWaitingForTheExportStopsTheIterationBeforeTheNextPass()
        {
            SetUpClassicTest();
            Console.Iteration.MaxCount = 3;
            Console.AutoExcelExportEnabled = true;
            Console.StartIteration();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
            Console.DataReadySyncer.Set();
            // With the Excel export on, after the first block the count reaches 1 and the console
            // then waits for the export.
            WaitFor(() => Console.Iteration.Count == 1, "the first pass");

            Console.Abort();
            // Releasing the export wait after Abort lets the console see the abort before pass 2
            // begins, so the count stays at 1 and the iteration ends with
            // IterationAbortedException.
            Console.ExportFileExecuted();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.IsType<IterationAbortedException>(Console.RuntimeException);
            Assert.Equal(1, Console.Iteration.Count);
        }

        [Fact]
        public void EachPassWaitsForTheDataSyncerAndTheExportExecuted()
        {
            SetUpClassicTest();
            Console.Iteration.MaxCount = 2;
            Console.AutoImageExportEnabled = true;
            Console.StartIteration();
            for (int pass = 1; pass <= 2; pass++)
            {
                Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
                Thread.Sleep(Moment);
                // The count does not move while the block is unanswered: on pass 1 it is still 0
                // after 300 ms, and it becomes 1 only after the syncer is set.
                Assert.Equal(pass - 1, Console.Iteration.Count);
                Console.DataReadySyncer.Set();
                WaitFor(() => Console.Iteration.Count == pass, "pass " + pass);

                // Until ExportFileExecuted is called no next block appears and the console does
                // not return to idle, so each pass waits on both signals.
                Assert.False(Console.DataReadyAsserter.WaitOne(Moment));
                Assert.NotEqual(States.Idling, Console.State);
                Console.ExportFileExecuted();
            }
            Assert.Equal(0, AnswerUntilIdling());
            Assert.Null(Console.RuntimeException);
        }

        [Fact]
        public void BusyAndIdleArePublishedThroughTheNamedEvents()
        {
            // OpenExisting succeeds only if the bench has already created these named events.
            using (EventWaitHandle idling = EventWaitHandle.OpenExisting(StaConsoleStatusEvents.IdlingEventName))
            using (EventWaitHandle busy = EventWaitHandle.OpenExisting(StaConsoleStatusEvents.BusyEventName))
            {
                SetUpClassicTest();
                Assert.True(idling.WaitOne(0));
                Assert.False(busy.WaitOne(0));

                Console.Run();
                Assert.True(busy.WaitOne(0));
                Assert.False(idling.WaitOne(0));

                AnswerUntilIdling();
                // The idling event is awaited rather than polled, because it may be set a little
                // after the state changes.
                Assert.True(idling.WaitOne(Timeout));
                Assert.False(busy.WaitOne(0));
            }
        }

        [Fact]
        public void ReturnToIdleWaitsWhileAnotherProcessAwaitsCompletion()
        {
            SetUpClassicTest();
            using (EventWaitHandle idling = EventWaitHandle.OpenExisting(StaConsoleStatusEvents.IdlingEventName))
            using (EventWaitHandle waiting = new EventWaitHandle(true, EventResetMode.ManualReset, "StaConsoleWaitForCompletion"))
            using (EventWaitHandle completed = new EventWaitHandle(false, EventResetMode.ManualReset, "StaConsoleExecutionCompleted"))
            {
                Console.Run();
                Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
                Console.DataReadySyncer.Set();
                Assert.True(idling.WaitOne(Timeout));

                // The console publishes idle, then holds its state until the other side completes.
                Thread next = new Thread(() => Console.Run());
                next.Start();
                // The second Run is still held after one second; once waiting is reset and
                // completed is set, it returns within Timeout and runs normally.
                Assert.False(next.Join(TimeSpan.FromSeconds(1)));
                waiting.Reset();
                completed.Set();
                Assert.True(next.Join(Timeout));
                Assert.Equal(1, AnswerUntilIdling());
            }
        }
    }

    /// <summary>
    /// Jobs 5 and 7: debug mode, and the console's handling of instrument errors during a run and
    /// while idle with standby or external resources in operation.
    /// </summary>
    public class ConsoleSupervisionTests : BenchFixture
    {
        [Fact]
        public void DebugModeIsBusyWithoutRunUntilClearedAndAnAbortInItSparesTheNextRun()
        {
            ApplicationTestSetupFixture application = Bench.Fixtures.ApplicationTest;
            // Debugging uses a new, empty definition with the default recording flag.
            application.SetUpForDebugging(new ApplicationTestDefinition());
            Bench.Fixtures.Working = application;
            int idled = Ports.IdleCount;

            Console.AssertDebugMode();
            Assert.Equal(States.Busy, Console.State);
            // In debug mode the console is Busy but produces no data block, because nothing is
            // run.
            Assert.False(Console.DataReadyAsserter.WaitOne(TimeSpan.FromMilliseconds(300)));
            Assert.True(application.Setup.Debugging);

            // An abort while debugging ends with the session and spares the next run.
            Console.Abort();
            Console.ClearDebugMode();
            Assert.Equal(States.Idling, Console.State);
            Assert.False(application.Setup.Debugging);
            // Ending the debug session idles the ports exactly once.
            Assert.Equal(idled + 1, Ports.IdleCount);
            Console.Run();
            Assert.Equal(1, AnswerUntilIdling());
            Assert.NotNull(Console.LastRecord);
        }

        [Fact]
        public void ErrorFlaggedWhileDebuggingIsReportedWhenDebuggingEnds()
        {
            SetUpClassicTest();
            int idled = Ports.IdleCount;
            // The first ClearDebugMode happens outside debug mode; the final count shows that only
            // the clear ending the session idles the ports.
            Console.ClearDebugMode();
            Console.AssertDebugMode();

            GenericSetupException error = new GenericSetupException("overload");
            Cuio.RaiseError(error);
            Assert.Equal(States.Aborting, Console.State);
            Console.ClearDebugMode();
            Assert.Equal(States.Idling, Console.State);
            // The error is reported when debugging ends, as the very object that was raised, not
            // wrapped.
            Assert.Same(error, Console.RuntimeException);
            Assert.Equal(idled + 1, Ports.IdleCount);
        }

        [Fact]
        public void ErrorFlaggedDuringRunAbortsItAndBecomesTheRuntimeException()
        {
            SetUpClassicTest();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));

            GenericSetupException error = new GenericSetupException("overload");
            Cuio.RaiseError(error);
            // An error flagged mid-run moves the console to Aborting at once; the run then ends
            // without a record and reports the same error object.
            Assert.Equal(States.Aborting, Console.State);
            Console.DataReadySyncer.Set();
            AnswerUntilIdling();
            Assert.Same(error, Console.RuntimeException);
            Assert.Null(Console.LastRecord);
        }

        [Fact]
        public void IdleInterlockOrEmergencyErrorSwitchesStandbyOffAndIdlesThePorts()
        {
            int idled = Ports.IdleCount;
            Cuio.RaiseError(new InterlockOpenException("without standby"));
            // With standby off, an idle interlock error is not reported at all.
            Assert.Null(Console.RuntimeException);

            Standby.InOperation = true;
            InterlockOpenException interlock = new InterlockOpenException("interlock");
            Cuio.RaiseError(interlock);
            // With standby on, the interlock error is wrapped in HighVoltageStandbyOffException,
            // standby is switched off, and the ports are idled once.
            Assert.Same(interlock, Assert.IsType<HighVoltageStandbyOffException>(Console.RuntimeException).InnerException);
            Assert.False(Standby.InOperation);
            Assert.Equal(idled + 1, Ports.IdleCount);

            Standby.InOperation = true;
            Cuio.RaiseError(new EmergencyResetException("emergency"));
            // An emergency reset gives EmergencyStandbyOffException instead and idles the ports a
            // second time.
            Assert.IsType<EmergencyStandbyOffException>(Console.RuntimeException);
            Assert.False(Standby.InOperation);
            Assert.Equal(idled + 2, Ports.IdleCount);

            // Standby is off now, so the idle handler is detached.
            Cuio.RaiseError(new InterlockOpenException("again"));
            // The later interlock error leaves the emergency report in place.
            Assert.IsType<EmergencyStandbyOffException>(Console.RuntimeException);
        }

        [Fact]
        public void IdleCommunicationErrorsAbortTheResourceAndSwitchStandbyOffOnlyWhenInOperation()
        {
            int idled = Ports.IdleCount;
            int aborted = External.Aborted.Count;
            External.Active = true;
            GenericSetupException generic = new GenericSetupException("generic");
            Cuio.RaiseError(generic);
            // A generic idle error becomes RuntimeException unwrapped.
            Assert.Same(generic, Console.RuntimeException);

            HvceCommunicationException hvce = new HvceCommunicationException("hvce");
            Cuio.RaiseError(hvce);
            UhveCommunicationException uhve = new UhveCommunicationException("uhve");
            Cuio.RaiseError(new ChainedExternalResourceCommunicationException("chained", uhve));
            // GetRange from the saved count takes only the entries added in this test. The chained
            // exception contributes its inner exception, not itself.
            Assert.Equal(new ExternalResourceCommunicationException[] { hvce, uhve }, External.Aborted.GetRange(aborted, External.Aborted.Count - aborted));
            Assert.Same(generic, Console.RuntimeException);
            // Communication errors abort the external resource but change neither the reported
            // exception nor the port idle count while standby is off.
            Assert.Equal(idled, Ports.IdleCount);

            Standby.InOperation = true;
            PowerFixtureCommunicationException fixture = new PowerFixtureCommunicationException("fixture");
            Cuio.RaiseError(fixture);
            Assert.Same(fixture, External.Aborted[External.Aborted.Count - 1]);
            // With standby on, a power-fixture communication error is also aborted, and it is
            // reported wrapped in EmergencyStandbyOffException with standby switched off.
            Assert.Same(fixture, Assert.IsType<EmergencyStandbyOffException>(Console.RuntimeException).InnerException);
            Assert.False(Standby.InOperation);
        }

        [Fact]
        public void RunErrorsWithStandbyInOperationAreTheRunsOwnAndIdleHandlingReturnsAfterwards()
        {
            Standby.InOperation = true;
            SetUpClassicTest();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
            InterlockOpenException error = new InterlockOpenException("interlock");
            Cuio.RaiseError(error);
            Console.DataReadySyncer.Set();
            AnswerUntilIdling();
            // During a run the interlock error is the run's own error, unwrapped, and standby
            // stays on.
            Assert.Same(error, Console.RuntimeException);
            Assert.True(Standby.InOperation);

            Cuio.RaiseError(new InterlockOpenException("idle"));
            // Once the console is idle again, the same kind of error takes the idle path and
            // switches standby off.
            Assert.IsType<HighVoltageStandbyOffException>(Console.RuntimeException);
            Assert.False(Standby.InOperation);
        }
    }
}
