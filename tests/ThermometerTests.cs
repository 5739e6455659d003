using System.Collections.Generic;
using System.Threading;

using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 23: the thermometer polled by the bench, its text in the records and its script function.
    /// </summary>
    public class ThermometerTests : BenchFixture
    {
        private const string ReadThermometer = "readThermometerOfN1265A";

        private IThermometer Thermometer
        {
            get { return ((ITestBench)Bench).Thermometer; }
        }

        [Fact]
        public void RecordsAndTheScriptFunctionFollowTheThermometerAlsoOnAReopenedBench()
        {
            StandIn.Temperatures = new double[] { 30.0, 20.0 };
            // The expected text lists each channel and their difference, here 30.0 - 20.0 = 10.0,
            // and channel 2 must read 20.0 through the script function.
            AssertRunReads(" CH1 30.0[C], CH2 20.0[C], CH1-CH2 10.0[C]", 20.0);

            Provider.CloseTestBench();
            Bench = (TestBench)Provider.CreateTestBench();
            StandIn.Temperatures = new double[] { 41.0, 35.5 };
            AssertRunReads(" CH1 41.0[C], CH2 35.5[C], CH1-CH2 5.5[C]", 35.5);
        }

        [Fact]
        public void PollingIsSuspendedDuringARunAndResumedAfterIt()
        {
            // Waits until polling has delivered 25.0 on channel 1 before the run starts.
            WaitFor(() => Thermometer.GetTemperature(1) == 25.0, "the thermometer to poll");
            SetUpClassicTest();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout), "no data block");
            StandIn.Temperatures = new double[] { 50.0, 25.0 };
            // While the run waits at its data block, 400 ms pass and channel 1 still shows 25.0
            // rather than 50.0, so no poll was made in that time.
            Thread.Sleep(400);
            Assert.Equal(25.0, Thermometer.GetTemperature(1));
            Console.DataReadySyncer.Set();
            AnswerUntilIdling();

            // The record carries the 25.0 read before the run; right after the run the thermometer
            // already shows 50.0, and the later change to 60.0 arrives by polling.
            Assert.StartsWith(" CH1 25.0[C]", Console.LastRecord.TestTarget);
            Assert.Equal(50.0, Thermometer.GetTemperature(1));
            StandIn.Temperatures = new double[] { 60.0, 25.0 };
            WaitFor(() => Thermometer.GetTemperature(1) == 60.0, "polling to resume");
        }

        [Fact]
        public void ThermometerFunctionReadsNaNOutsideTheChannelsAndRejectsOtherArguments()
        {
            PrimitiveTestSetupFixture primitive = SetUpClassicTest();
            // Here the function comes from the setup's external script context query rather than
            // from its script context.
            Function read = primitive.Setup.ExternalScriptContextQuery().FindFunction(ReadThermometer);

            // Channel 3 gives NaN rather than an error, while a string or a missing channel fails
            // the signature check.
            Assert.True(double.IsNaN(((NumericType)read.Evaluate(new NumericType(3))).Value));
            Assert.Throws<FunctionSignatureMismatchException>(() => read.Evaluate(new StringType("1")));
            Assert.Throws<FunctionSignatureMismatchException>(() => read.Evaluate());
        }

        private void AssertRunReads(string text, double channel2)
        {
            double channel1 = StandIn.Temperatures[0];
            WaitFor(() => Thermometer.GetTemperature(1) == channel1, "the thermometer to poll");
            PrimitiveTestSetupFixture primitive = SetUpClassicTest();
            Console.Run();
            AnswerUntilIdling();

            Assert.Equal(text, Console.LastRecord.TestTarget);
            Function read = primitive.Setup.ScriptContext.FindFunction(ReadThermometer);
            // Channel 2 read through the script function must equal the value polled for the
            // record.
            Assert.Equal(channel2, ((NumericType)read.Evaluate(new NumericType(2))).Value);
        }
    }

    /// <summary>
    /// Job 27: thermo triggers kept by the bench and the iteration passes they gate.
    /// </summary>
    public class ThermoTriggerTests : BenchFixture
    {
        [Fact]
        public void RecalledTriggerHoldsAnIterationPassUntilTheReadingEntersItsBand()
        {
            // The trigger and the waiter settings are put on the console, and the bench is then
            // reopened, so the checks below see them as recalled.
            Console.ThermoTriggerList.ThermoTriggers.Add(new ThermoTrigger { Temp = "T2", Center = 40.0, Radius = 0.5 });
            Console.Iteration.WaiterEnabled = true;
            Console.Iteration.MaxCount = 1;
            Provider.CloseTestBench();
            Bench = (TestBench)Provider.CreateTestBench();

            ThermoTrigger trigger = Assert.Single(Console.ThermoTriggerList.ThermoTriggers);
            Assert.Equal("T2", trigger.Temp);
            Assert.Equal(40.0, trigger.Center);
            Assert.Equal(0.5, trigger.Radius);
            Assert.True(Console.Iteration.WaiterAvailable && Console.Iteration.WaiterEnabled);

            SetUpClassicTest();
            Console.StartIteration();
            // With the waiter holding the pass, no data block may come within 300 ms while T2 is
            // outside 40.0 ± 0.5.
            WaitForWaiter();
            Assert.False(Console.DataReadyAsserter.WaitOne(300), "the pass started outside the band");
            // T2 moves to 39.8, which is 0.2 from the center and so inside the radius, and exactly
            // one pass runs.
            StandIn.Temperatures = new double[] { 25.0, 39.8 };
            Assert.Equal(1, AnswerUntilIdling());
            Assert.Equal(1, Console.Iteration.Count);
            Assert.NotNull(Console.LastRecord);
        }

        [Fact]
        public void TriggersAreTakenInTurnAndNopEndAndBreakSkipThePass()
        {
            List<ThermoTrigger> triggers = Console.ThermoTriggerList.ThermoTriggers;
            triggers.Add(new ThermoTrigger { Temp = "T1", Center = 25.0, Radius = 0.5, Action = "TRIG" });
            triggers.Add(new ThermoTrigger { Temp = "T1-T2", Center = 0.0, Radius = 0.5, Action = "NOP" });
            Console.Iteration.WaiterEnabled = true;
            Console.Iteration.MaxCount = 2;
            SetUpClassicTest();

            // TRIG, NOP, then back to the first trigger: TRIG; the second trigger is next.
            Console.StartIteration();
            Assert.Equal(2, AnswerUntilIdling());
            Assert.Equal(2, Console.Iteration.Count);
            // A WaitIndex of 1 means the next trigger taken is the second one.
            Assert.Equal(1, Console.Iteration.Waiter.WaitIndex);

            // TRIG, then END ends the iteration before the count does.
            triggers[1].Action = "END";
            Console.StartIteration();
            Assert.Equal(1, AnswerUntilIdling());
            Assert.Equal(1, Console.Iteration.Count);

            // Outside every band, Break ends the wait without a pass.
            StandIn.Temperatures = new double[] { 30.0, 30.0 };
            Console.StartIteration();
            WaitForWaiter();
            // BreakIteration releases the waiting iteration, with no pass run and no record left.
            Console.BreakIteration();
            Assert.Equal(0, AnswerUntilIdling());
            Assert.Null(Console.LastRecord);
        }

        private void WaitForWaiter()
        {
            // Returns once the waiter has reached BeforeInterlock, the state in which it holds the
            // next pass.
            IIterationWaiter waiter = Console.Iteration.Waiter;
            WaitFor(() => waiter.State == IterationWaiter.State.BeforeInterlock, "the waiter to hold the pass");
        }
    }
}
