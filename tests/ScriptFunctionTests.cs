/*
 * Exercises the script functions the bench offers to scripts. Each function is looked up by name,
 * either from the external context pool or from a setup's script context, and called with values
 * wrapped as script strings and numbers. Tests cover the device-id, supplement and remark
 * functions and how they reach the test record, the analyzer name, an abortable sleep, the N1272A
 * selector queries and the gate charge functions. Several tests swap shared state (selector
 * settings, the gate charge control, debug mode) and restore it in a finally block, so later tests
 * start from the same state. A failure inside a function surfaces as FunctionAbendException, with
 * the real cause two inner exceptions down.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Products.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Jobs 21, 22, 24 and 25: the script functions a fixture pools for the host's script engine.
    /// </summary>
    public class ScriptFunctionTests : BenchFixture
    {
        private static ScriptDataType S(string text)
        {
            // Wraps text as a script string argument for Evaluate.
            return new StringType(text);
        }

        private static ScriptDataType N(double value)
        {
            // Wraps a double as a script numeric argument for Evaluate.
            return new NumericType(value);
        }

        /// <summary>
        /// The pool the application fixture hands to the host's external context.
        /// </summary>
        private static Function Addon(string name)
        {
            Function function = ExternalContext.ScriptAddonQuery().Find(name);
            // Fails the test right here when the pool has no function of that name, so callers
            // never get null back.
            Assert.NotNull(function);
            return function;
        }

        private static double Number(ScriptDataType value)
        {
            // Fails unless the result is exactly a NumericType, then unwraps its double; used to
            // compare the 0.0 and -1.0 results the functions give.
            return Assert.IsType<NumericType>(value).Value;
        }

        /// <summary>
        /// Asserts that a script function stopped the program with the given cause.
        /// </summary>
        private static void AssertAbend<T>(Action call) where T : Exception
        {
            // The cause sits two levels below the abend, and Assert.IsType demands that exact
            // type, so a subclass of T would not pass.
            FunctionAbendException abend = Assert.Throws<FunctionAbendException>(call);
            Assert.IsType<T>(abend.InnerException.InnerException);
        }

        [Fact]
        public void TestInfoSetByScriptReachesTheRecordOfTheRun()
        {
            // The run is held at its first data block, so the functions below act while a run is
            // in progress, and the record is checked only after the block is released.
            PrimitiveTestSetupFixture primitive = SetUpClassicTest();
            Console.Run();
            Assert.True(Console.DataReadyAsserter.WaitOne(Timeout), "no data block");

            // The setup's script runs while its data block waits for the host.
            IScriptContext script = primitive.Setup.ScriptContext;
            script.FindFunction("setDeviceId").Evaluate(S("D7"));
            script.FindFunction("setDeviceIdSupplement").Evaluate(S("-s2"));
            // setRemarks returns 0.0 on success, and each getter then gives back exactly the
            // string that was set.
            Assert.Equal(0.0, Number(script.FindFunction("setRemarks").Evaluate(S("cold"))));
            Assert.Equal("D7", script.FindFunction("getDeviceId").Evaluate().ToString());
            Assert.Equal("-s2", script.FindFunction("getDeviceIdSupplement").Evaluate().ToString());
            Assert.Equal("cold", script.FindFunction("getRemarks").Evaluate().ToString());
            // A number where text is expected fails the signature check, and the remark is not
            // changed: the record below still holds cold.
            Assert.Throws<FunctionSignatureMismatchException>(() => script.FindFunction("setRemarks").Evaluate(N(1)));

            // Releasing the data block lets the run finish; LastRecord must then be a TestRecord.
            Console.DataReadySyncer.Set();
            AnswerUntilIdling();
            TestRecord record = Assert.IsType<TestRecord>(Console.LastRecord);
            // The target starts with the device id and ends with the supplement, so D7 and -s2
            // give a target beginning D7 and ending -s2, with any text allowed between.
            Assert.StartsWith("D7", record.TestTarget);
            Assert.EndsWith("-s2", record.TestTarget);
            Assert.Equal("cold", record.Remarks);
        }

        [Fact]
        public void EmptyTargetIsIgnoredAndTheNextRunStartsFromTheTag()
        {
            // The tag set on the bench is where the device id of the next run starts from.
            Bench.TargetTag = "T1";
            Addon("setDeviceId").Evaluate(S("D9"));
            // An empty device id is ignored, so D9 stays in place, as the getter confirms below.
            Addon("setDeviceId").Evaluate(S(""));
            Addon("setRemarks").Evaluate(S("x"));
            Addon("setDeviceIdSupplement").Evaluate(S("y"));
            Assert.Equal("D9", Addon("getDeviceId").Evaluate().ToString());

            // Unlike the target, an empty supplement clears it.
            Addon("setDeviceIdSupplement").Evaluate(S(""));
            Assert.Equal("", Addon("getDeviceIdSupplement").Evaluate().ToString());

            // After the run the target starts with T1, not D9, the remark x set before the run is
            // not in the record, and getDeviceId reports T1.
            SetUpClassicTest();
            Console.Run();
            AnswerUntilIdling();
            TestRecord record = Assert.IsType<TestRecord>(Console.LastRecord);
            Assert.StartsWith("T1", record.TestTarget);
            Assert.Equal("", record.Remarks);
            Assert.Equal("T1", Addon("getDeviceId").Evaluate().ToString());
        }

        [Fact]
        public void SleepWaitsOrStopsWhenTheConsoleAborts()
        {
            // @Analyzer takes no argument and returns B1500A on this bench.
            Assert.Equal("B1500A", Addon("@Analyzer").Evaluate().ToString());

            Function sleep = Addon("sleep");
            Stopwatch watch = Stopwatch.StartNew();
            // A 0.3 s sleep returns 0.0 once it has waited; the range allows 10 ms under the
            // requested 300 ms and up to 2 s on a slow machine.
            Assert.Equal(0.0, Number(sleep.Evaluate(N(0.3))));
            Assert.InRange(watch.ElapsedMilliseconds, 290, 2000);

            // Abort is only used inside debug mode here, and the finally clears that mode even
            // when an assertion fails, so later tests do not inherit it.
            Console.AssertDebugMode();
            try
            {
                // Starting from NaN means a thread that never assigned a result fails the -1.0
                // check.
                double result = double.NaN;
                Thread sleeper = new Thread(() => result = Number(sleep.Evaluate(N(3))));
                watch.Restart();
                sleeper.Start();
                // The 200 ms head start lets the sleeper enter its 3 s wait before the abort
                // arrives.
                Thread.Sleep(200);
                Console.Abort();
                Assert.True(sleeper.Join(Timeout), "sleep did not return");
                // An aborted sleep returns -1.0, and long before its 3 s: between 150 ms, the head
                // start less some slack, and 2 s.
                Assert.Equal(-1.0, result);
                Assert.InRange(watch.ElapsedMilliseconds, 150, 2000);
            }
            finally
            {
                Console.ClearDebugMode();
            }
        }

        [Fact]
        public void SleepRejectsNegativeAndNaNAndShortWaitsIgnoreAbort()
        {
            Function sleep = Addon("sleep");
            // Negative and NaN durations are refused with an out-of-range error rather than
            // treated as no wait.
            Assert.Throws<FunctionArgumentOutOfRangeException>(() => sleep.Evaluate(N(-0.5)));
            Assert.Throws<FunctionArgumentOutOfRangeException>(() => sleep.Evaluate(N(double.NaN)));
            // A string duration, or any argument at all to @Analyzer, fails the signature check.
            Assert.Throws<FunctionSignatureMismatchException>(() => sleep.Evaluate(S("1")));
            Assert.Throws<FunctionSignatureMismatchException>(() => Addon("@Analyzer").Evaluate(N(1)));

            Console.AssertDebugMode();
            try
            {
                // With an abort already raised, a 0.05 s sleep still completes with 0.0 while a
                // 0.5 s sleep returns -1.0, so the effect of an abort depends on the length of the
                // wait.
                Console.Abort();
                Assert.Equal(0.0, Number(sleep.Evaluate(N(0.05))));
                Assert.Equal(-1.0, Number(sleep.Evaluate(N(0.5))));
            }
            finally
            {
                Console.ClearDebugMode();
            }
        }

        [Fact]
        public void N1272AFunctionsAnswerFromTheSelector()
        {
            // The selector settings outlive this test, so the four values changed below are saved
            // first and put back in the finally.
            CmaConfigurator cma = SpaConfiguration.DeviceCapacitanceSelector.Configurator.Cma;
            double delay = cma.BiasDelay;
            IDescriptor mfCmu = cma.MfCmu, smu = cma.Smu, hvSmu = cma.HvSmu;
            try
            {
                // Set after the bench was built: the functions read the selector when they run.
                Descriptor cmu = new Descriptor("CMU1");
                cma.BiasDelay = 0.25;
                cma.MfCmu = cmu;
                cma.Smu = null;
                // A default-constructed descriptor counts as no unit assigned, the same as null,
                // as the two abends below show.
                cma.HvSmu = new Descriptor();
                // Each applyN1272ACorrection call raises this counter by exactly one.
                int corrections = cma.Corrections;

                Assert.Equal(0.0, Number(Addon("applyN1272ACorrection").Evaluate()));
                Assert.Equal(corrections + 1, cma.Corrections);
                Assert.Equal(0.25, Number(Addon("getN1272ABiasDelay").Evaluate()));
                // getN1272AMFCMU hands back the very descriptor instance set on the configurator,
                // wrapped in a DescriptorType.
                Assert.Same(cmu, Assert.IsType<DescriptorType>(Addon("getN1272AMFCMU").Evaluate()).Obj);
                AssertAbend<DeviceCapacitanceSelectorUnitNotAssignedException>(() => Addon("getN1272ASMU").Evaluate());
                AssertAbend<DeviceCapacitanceSelectorUnitNotAssignedException>(() => Addon("getN1272AHVSMU").Evaluate());
            }
            finally
            {
                cma.BiasDelay = delay;
                cma.MfCmu = mfCmu;
                cma.Smu = smu;
                cma.HvSmu = hvSmu;
            }
        }

        [Fact]
        public void WithoutSelectorN1272AFunctionsAnswerTheNullSet()
        {
            DeviceCapacitanceSelectorControl selector = SpaConfiguration.DeviceCapacitanceSelector;
            try
            {
                // The bench is closed and reopened with no selector configured, so its functions
                // are built without one; only the selector reference is put back afterwards.
                Provider.CloseTestBench();
                SpaConfiguration.DeviceCapacitanceSelector = null;
                Bench = (TestBench)Provider.CreateTestBench();

                // Without a selector, the correction and the bias delay answer 0.0 instead of
                // failing, while asking for a unit still abends.
                Assert.Equal(0.0, Number(Addon("applyN1272ACorrection").Evaluate()));
                Assert.Equal(0.0, Number(Addon("getN1272ABiasDelay").Evaluate()));
                AssertAbend<DeviceCapacitanceSelectorUnitNotAssignedException>(() => Addon("getN1272AMFCMU").Evaluate());
            }
            finally
            {
                SpaConfiguration.DeviceCapacitanceSelector = selector;
            }
        }

        [Fact]
        public void GateChargeFunctionsDriveTheMeasurement()
        {
            // The preset manager's control is replaced by a fresh one so the test works on a known
            // measurement, and the original goes back in the finally.
            GateChargeAdapterControl original = GateChargeAdapterPresetManager.Control;
            GateChargeAdapterControl control = new GateChargeAdapterControl();
            GateChargeAdapterPresetManager.Control = control;
            try
            {
                GateChargeMeasurement qg = control.Measurement;
                // Names are slash-separated paths into the measurement: setQg writes the number
                // into the addressed field and returns 0.0, and getQg reads that same field back.
                Assert.Equal(0.0, Number(Addon("setQg").Evaluate(S("HighCurrent/Drive/Ig"), N(0.002))));
                Assert.Equal(0.002, qg.HighCurrent.Drive.Ig.Value);
                Assert.Equal(0.002, Number(Addon("getQg").Evaluate(S("HighCurrent/Drive/Ig"))));

                IQualifiedDouble[] times = { new QualifiedDouble { Value = 1e-6 }, new QualifiedDouble { Value = 2e-6 } };
                qg.HighCurrent.TimeDomain.Time = times;
                // listQg wraps the vectors at the path in a VectorDataType; here the collection
                // holds one vector, the same array instance assigned above.
                object listed = Assert.IsType<VectorDataType>(Addon("listQg").Evaluate(S("HighCurrent/TimeDomain/Time"))).Obj;
                Assert.Same(times, Assert.Single(((QualifiedDoubleVectorCollection)listed).Vectors));

                qg.Adapter.ModelName = "QgA";
                Assert.Equal("QgA", Addon("getQgAdapter").Evaluate().ToString());

                // The device id set through the script is the one the measurement targets during
                // performQg.
                Addon("setDeviceId").Evaluate(S("Q1"));
                Assert.Equal(0.0, Number(Addon("performQg").Evaluate(S("HighCurrent/Operation/Switching"))));
                Assert.Equal("Q1", qg.Targeting());
                Assert.Equal(0.0, Number(Addon("throwQg").Evaluate()));

                GateChargeOperationException failure = new GateChargeOperationException("no gate");
                qg.Failure = failure;
                // A failure set on the measurement makes performQg return -1.0; the failure is
                // then held, and the next throwQg throws it as the cause two levels under the
                // abend.
                Assert.Equal(-1.0, Number(Addon("performQg").Evaluate(S("HighVoltage/Operation/Switching"))));
                FunctionAbendException abend = Assert.Throws<FunctionAbendException>(() => Addon("throwQg").Evaluate());
                Assert.Same(failure, abend.InnerException.InnerException);
                // The first throw consumes the held failure, so a second throwQg returns 0.0
                // again.
                Assert.Equal(0.0, Number(Addon("throwQg").Evaluate()));
            }
            finally
            {
                GateChargeAdapterPresetManager.Control = original;
            }
        }

        [Fact]
        public void GateChargeFunctionsRejectWrongArguments()
        {
            Function setQg = Addon("setQg");
            Function getQg = Addon("getQg");
            const string Ig = "HighCurrent/Drive/Ig";

            // The type check the engine makes first.
            Assert.Throws<FunctionSignatureMismatchException>(() => setQg.Evaluate(N(1), S(Ig)));
            Assert.Throws<FunctionSignatureMismatchException>(() => getQg.Evaluate(N(1)));

            // The value check each function makes again when it is evaluated.
            IFunctionImplementation set = setQg.Implementation;
            IFunctionImplementation get = getQg.Implementation;
            Assert.Throws<FunctionSignatureMismatchException>(() => get.DoTypedEvaluation(null));
            Assert.Throws<FunctionSignatureMismatchException>(() => get.DoTypedEvaluation(new ScriptDataType[0]));
            Assert.Throws<FunctionSignatureMismatchException>(() => get.DoTypedEvaluation(new[] { N(1) }));
            Assert.Throws<FunctionSignatureMismatchException>(() => get.DoTypedEvaluation(new[] { S(Ig), S(Ig) }));
            Assert.Throws<FunctionSignatureMismatchException>(() => set.DoTypedEvaluation(null));
            Assert.Throws<FunctionSignatureMismatchException>(() => set.DoTypedEvaluation(new[] { S(Ig) }));
            Assert.Throws<FunctionSignatureMismatchException>(() => set.DoTypedEvaluation(new[] { N(1), S(Ig) }));
            Assert.Throws<FunctionSignatureMismatchException>(() => set.DoTypedEvaluation(new[] { S(Ig), S(Ig) }));
            Assert.Throws<FunctionSignatureMismatchException>(() => set.DoTypedEvaluation(new[] { S(Ig), null }));
        }

        [Fact]
        public void GateChargeNeedsAnAppliedAdapterAndKnownNames()
        {
            GateChargeAdapterControl original = GateChargeAdapterPresetManager.Control;
            GateChargeAdapterControl control = new GateChargeAdapterControl();
            GateChargeAdapterPresetManager.Control = control;
            try
            {
                // Unknown names throw ArgumentException directly from Evaluate, not wrapped in an
                // abend like the failures further down; Derived/VdsOff is likewise refused for
                // writing.
                Assert.Throws<ArgumentException>(() => Addon("getQg").Evaluate(S("HighCurrent/Drive/Nothing")));
                Assert.Throws<ArgumentException>(() => Addon("setQg").Evaluate(S("Derived/VdsOff"), N(1)));

                // Turned off, a failure is held silently; turned on again, it is dropped.
                control.Measurement.Failure = new GateChargeOperationException("no gate");
                Addon("setQg").Evaluate(S("ExceptionHandling/Throwing"), N(0));
                // With Throwing at 0, performQg still returns -1.0 for the failure, and throwQg
                // returns -1.0 instead of throwing.
                Assert.Equal(-1.0, Number(Addon("performQg").Evaluate(S("Derived/Operation/JESD24_2/Extraction"))));
                Assert.Equal(-1.0, Number(Addon("throwQg").Evaluate()));
                Addon("setQg").Evaluate(S("ExceptionHandling/Throwing"), N(1));
                Assert.Equal(0.0, Number(Addon("throwQg").Evaluate()));

                // With the configurator not applied, getQgAdapter still answers with the text Gate
                // Charge Adapter, while reading a value or performing a measurement abends with a
                // configuration exception.
                control.Configurator.Applied = false;
                Assert.Equal("Gate Charge Adapter", Addon("getQgAdapter").Evaluate().ToString());
                AssertAbend<GateChargeAdapterConfigurationException>(() => Addon("getQg").Evaluate(S("HighCurrent/Drive/Ig")));
                AssertAbend<GateChargeAdapterConfigurationException>(() => Addon("performQg").Evaluate(S("HighCurrent/Operation/Switching")));
            }
            finally
            {
                GateChargeAdapterPresetManager.Control = original;
                // Besides swapping the control back, Throwing is reset to 1 through the static
                // GateChargeFunctionMap, so later tests see failures thrown again.
                GateChargeFunctionMap.Set("ExceptionHandling/Throwing", new QualifiedDouble { Value = 1 });
            }
        }
    }
}
