using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public partial class TestSetupFixtureSet
    {
        /// <summary>
        /// Gives every fixture the N1272A callbacks of the configured selector. The configurator is
        /// looked up each time a callback runs, not here, so this also runs offline; without a
        /// selector the fixtures keep the Null set.
        /// </summary>
        private static void SetCmaFunctions(SpaConfiguration config, TestSetupFixture[] fixtures)
        {
            IDeviceCapacitanceSelectorControl control = config.GetDeviceCapacitanceSelectorControl();
            DeviceCapacitanceSelectorFunctionSet functions = control == null
                ? DeviceCapacitanceSelectorFunctionSet.Null
                : new DeviceCapacitanceSelectorFunctionSet(
                    () => GetConfigurator(control).ApplyCorrection(),
                    () => GetConfigurator(control).BiasDelay,
                    () => GetConfigurator(control).MfCmu,
                    () => GetConfigurator(control).Smu,
                    () => GetConfigurator(control).HvSmu);

            foreach (TestSetupFixture fixture in fixtures)
            {
                fixture.SetCmaFunctions(functions);
            }
        }
    }
}
