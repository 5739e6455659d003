/*
 * Tests converting setups between analyzer models. Each test reopens the bench on a target model
 * with OpenOn. Converter delegates from TestSetupProvider and TestSetupPlugin then turn a classic
 * or tracer setup into the target's setup type. Title and parameters are copied, and unit and
 * range values are translated. The translator sets are also queried directly, and the tests cover
 * failing conversions, conversion back to the base setup types and setups that pass through
 * untouched. Dispose puts the model and setup context back so the next test starts from the
 * default state.
 */
using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Xunit;
using B2900 = Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;
using B2900Tracer = Agilent.B1500.Test.Methods.TracerTest.AgB2900A;
using E5270 = Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B;
using E5270Tracer = Agilent.B1500.Test.Methods.TracerTest.AgE5270B;
using Ag415x = Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;
using Query415x = Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup;
using QueryB2900 = Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup;
using Setup = Agilent.B1500.Test.Methods.TestSetup;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 18: setups converted between analyzer models through the converters the bench registers
    /// with the host, and the unit and range translators they rest on.
    /// </summary>
    public class ConversionTests : BenchFixture
    {
        /// <summary>
        /// OpenOn leaves StandIn.Model on whatever model the test chose. Resetting it here, and
        /// switching back to GlobalContext.Context, keeps a later test from starting on the wrong
        /// model.
        /// </summary>
        public override void Dispose()
        {
            StandIn.Model = SpaModel.Agb1500;
            base.Dispose();
            TestSetupContext.SwitchSetupContext(GlobalContext.Context);
        }

        [Fact]
        public void B1500ASetupsConvertForEachModelKeepingTitleAndParameters()
        {
            OpenOn(SpaModel.AgB2900A);
            // Classic sets no ImRange or VmRange, so the expected ranges are what the converter
            // writes for the target. For this model they are 10nA and 2V, which is what the B1500A
            // translator table below gives for 1pA and 500mV. The E5270 block that follows keeps
            // 1pA and 500mV unchanged.
            AssertConverted(TestSetupProvider.Converter(Classic("SMU2:HP")), typeof(B2900.IvSweepTestSetup), "SMU2:HP", "10nA", "2V");
            // TestSetupProvider and TestSetupPlugin are used interchangeably, so both must expose
            // the same classic and tracer converters.
            AssertConverted(TestSetupPlugin.TracerConverter(Tracer("SMU2:HP")), typeof(B2900Tracer.IvTracerTestSetup), "SMU2:HP", "10nA", "2V");

            OpenOn(SpaModel.AgE5270B);
            AssertConverted(TestSetupPlugin.Converter(Classic("SMU2:HP")), typeof(E5270.IvSweepTestSetup), "SMU2:HP", "1pA", "500mV");
            AssertConverted(TestSetupProvider.TracerConverter(Tracer("SMU2:HP")), typeof(E5270Tracer.IvTracerTestSetup), "SMU2:HP", "1pA", "500mV");

            OpenOn(SpaModel.Ag415xC);
            // The 415x converter rebuilds the ASHR unit as SMU2:HR. Its lowest current range is
            // 10pA, so 1pA widens to 10pA, while 500mV still becomes 2V.
            AssertConverted(TestSetupProvider.Converter(Classic("SMU2:ASHR")), typeof(Ag415x.IvSweepTestSetup), "SMU2:HR", "10pA", "2V");
        }

        [Fact]
        public void SetupTheTargetCannotHoldFailsNamingModelAndTitle()
        {
            OpenOn(SpaModel.AgB2900A);
            // The conversion runs inside a lambda so that the throw happens within Assert.Throws.
            // An SMU1:HR unit has no counterpart on this model, so the failure names "B2900A".
            AssertFails(() => TestSetupProvider.Converter(Classic("SMU1:HR")), "B2900A");
            AssertFails(() => TestSetupProvider.TracerConverter(Tracer("SMU1:HR")), "B2900A");

            OpenOn(SpaModel.Ag415xC);
            // On the 415x the HC unit is refused, and the exception carries the model name "4156C"
            // rather than the enum name.
            AssertFails(() => TestSetupPlugin.Converter(Classic("SMU1:HC")), "4156C");
        }

        [Fact]
        public void TranslatorsWidenOnlyTheRangesTheTargetLacks()
        {
            // Setups written for the B1500A ("" or "B1500A") get the B1500A translators; any other
            // model gets the target's default ones, which keep the ranges.
            string[] currents = { "1pA", "10pA", "100pA", "1nA", "10nA", "1uA", "3pA" };
            string[] voltages = { "500mV", "2V", "5V", "40V", "3V" };
            // Both sets are B1500A translators: b2900 is asked for source "B1500A" and ag415x for
            // source "", which counts as B1500A.
            IParameterTranslatorSet b2900 = QueryB2900.QueryTranslatorSet("B1500A");
            IParameterTranslatorSet ag415x = Query415x.QueryTranslatorSet("");
            // Example: on b2900, 1pA through 1nA all widen to 10nA, 10nA and 1uA stay the same,
            // and "3pA" is no range at all, so the result is null.
            Assert.Equal(new[] { "10nA", "10nA", "10nA", "10nA", "10nA", "1uA", null }, currents.Select(r => Text(b2900.SmuMonitorSetup.TranslateImRange(r))));
            // The 415x keeps ranges down to 10pA, so only 1pA widens. Every range from 10pA up
            // passes through unchanged.
            Assert.Equal(new[] { "10pA", "10pA", "100pA", "1nA", "10nA", "1uA", null }, currents.Select(r => Text(ag415x.SmuMonitorSetup.TranslateImRange(r))));
            // Voltage ranges: 500mV widens to 2V, 5V becomes 20V, 2V and 40V are kept, and the
            // unknown "3V" yields null.
            Assert.Equal(new[] { "2V", "2V", "20V", "40V", null }, voltages.Select(r => Text(b2900.SmuMonitorSetup.TranslateVmRange(r))));
            Assert.Equal(new[] { "2V", "2V", "20V", "40V", null }, voltages.Select(r => Text(ag415x.SmuMonitorSetup.TranslateVmRange(r))));
            // These four lines cross-check the rule: "" still gets the widening table on b2900. A
            // source of E5270B or B2900A gets the default translators, so 1pA survives.
            Assert.Equal("10nA", Text(QueryB2900.QueryTranslatorSet("").SmuMonitorSetup.TranslateImRange("1pA")));
            Assert.Equal("10pA", Text(Query415x.QueryTranslatorSet("B1500A").SmuMonitorSetup.TranslateImRange("1pA")));
            Assert.Equal("1pA", Text(QueryB2900.QueryTranslatorSet("E5270B").SmuMonitorSetup.TranslateImRange("1pA")));
            Assert.Equal("1pA", Text(Query415x.QueryTranslatorSet("B2900A").SmuMonitorSetup.TranslateImRange("1pA")));

            // Units: the 415xC rebuilds a B1500A ASHR SMU as its HR SMU of the same slot; others
            // keep their name; a name that is no SMU is refused.
            Assert.Equal("SMU2:HR", ag415x.Unit.Translate("SMU2:ASHR").ToString());
            // The translated unit carries the target model's own qualifier type, not just matching
            // text.
            Assert.IsType<Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.HrSmuQualifier>(ag415x.Unit.Translate("SMU2:ASHR").Qualifier);
            Assert.Equal("SMU3:HP", ag415x.Unit.Translate("SMU3:HP").ToString());
            Assert.Equal("SMU3:HP", b2900.Unit.Translate("SMU3:HP").ToString());
            Assert.IsType<Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.HpSmuQualifier>(b2900.Unit.Translate("SMU3:HP").Qualifier);
            // A name that is no SMU throws ArgumentException. AssertFails expects this same type
            // as the InnerException of a failed conversion.
            Assert.Throws<ArgumentException>(() => b2900.Unit.Translate("CMU1"));
            Assert.Throws<ArgumentException>(() => ag415x.Unit.Translate("GNDU"));
        }

        [Fact]
        public void OtherModelsSetupsConvertBackForB1500AAndUnhandledOnesPassUnchanged()
        {
            // The bench is still on the default model here, so a B2900 setup converts back to the
            // base IvSweepTestSetup and keeps its "Leak" title.
            Setup back = TestSetupProvider.Converter(Titled(new B2900.IvSweepTestSetup()));
            Assert.IsType<IvSweepTestSetup>(back);
            Assert.Equal("Leak", back.Title);
            Assert.IsType<MultiChannelIvSweepTestSetup>(TestSetupPlugin.Converter(new E5270.MultiChannelIvSweepTestSetup()));
            Assert.IsType<IvtSamplingTestSetup>(TestSetupProvider.Converter(new Ag415x.IvtSamplingTestSetup()));
            Assert.IsType<IvTracerTestSetup>(TestSetupProvider.TracerConverter(new E5270Tracer.IvTracerTestSetup()));

            // A setup no converter of the model takes comes back as the same instance.
            Setup own = new IvSweepTestSetup();
            Setup cv = new CvSweepTestSetup();
            Setup tracer = new IvTracerTestSetup();
            // Assert.Same proves passthrough returns the very instance rather than a copy. This
            // holds for a setup of the bench's own model, for CV setups and for tracer setups
            // given to the classic converter.
            Assert.Same(own, TestSetupProvider.Converter(own));
            Assert.Same(cv, TestSetupProvider.Converter(cv));
            Assert.Same(tracer, TestSetupProvider.Converter(tracer));
            Assert.Same(cv, TestSetupProvider.TracerConverter(cv));

            // On E5270 no converter takes a base IvtSamplingTestSetup, so it comes back unchanged.
            // On the default model, by contrast, the Ag415x sampling setup was converted.
            OpenOn(SpaModel.AgE5270B);
            Setup sampling = new IvtSamplingTestSetup();
            Assert.Same(sampling, TestSetupProvider.Converter(sampling));
        }

        /// <summary>
        /// The model is set between closing and creating, so the new bench is created against it.
        /// </summary>
        private void OpenOn(SpaModel model)
        {
            Provider.CloseTestBench();
            StandIn.Model = model;
            Bench = (TestBench)Provider.CreateTestBench();
        }

        /// <summary>
        /// The title and Vstart set here are the values AssertConverted and AssertFails check for
        /// after conversion.
        /// </summary>
        private static Setup Titled(Setup setup)
        {
            setup.Title = "Leak";
            setup.Parameters["Vstart"] = "-1.5";
            return setup;
        }

        private static Setup Classic(string unit)
        {
            Setup setup = Titled(new IvSweepTestSetup());
            setup.Parameters["Unit"] = unit;
            return setup;
        }

        private static Setup Tracer(string unit)
        {
            Setup setup = Titled(new IvTracerTestSetup());
            setup.Parameters["Unit"] = unit;
            return setup;
        }

        /// <summary>
        /// This ToString wrapper is null-safe, so a range the translator does not know compares as
        /// null in the sequence asserts.
        /// </summary>
        private static string Text(object value)
        {
            return value == null ? null : value.ToString();
        }

        private static void AssertConverted(Setup converted, Type type, string unit, string imRange, string vmRange)
        {
            Assert.IsType(type, converted);
            Assert.Equal("Leak", converted.Title);
            Assert.Equal("-1.5", converted.Parameters["Vstart"]);
            Assert.Equal(unit, converted.Parameters["Unit"]);
            Assert.Equal(imRange, converted.Parameters["ImRange"]);
            Assert.Equal(vmRange, converted.Parameters["VmRange"]);
        }

        /// <summary>
        /// Besides the model name, the failure must carry the source setup's title and wrap the
        /// ArgumentException raised while translating the unit.
        /// </summary>
        private static void AssertFails(Func<Setup> convert, string model)
        {
            var e = Assert.Throws<TestSetupConversionFailureException>(() => convert());
            Assert.Equal(model, e.Model);
            Assert.Equal("Leak", e.Title);
            Assert.IsType<ArgumentException>(e.InnerException);
        }
    }
}
