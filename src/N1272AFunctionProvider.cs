/*
 * Builds the selector's script functions from one DeviceCapacitanceSelectorFunctionSet, passing
 * its members as delegates to the implementations. Each Label constant is paired with one
 * implementation, and no delegate is called until the matching function is evaluated.
 */
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public class N1272AFunctionProvider
    {
        public class Label
        {
            public const string ApplyN1272ACorrection = "applyN1272ACorrection";
            public const string GetN1272ABiasDelay = "getN1272ABiasDelay";
            public const string GetN1272AMfCmu = "getN1272AMFCMU";
            public const string GetN1272ASmu = "getN1272ASMU";
            public const string GetN1272AHvSmu = "getN1272AHVSMU";
        }

        /// <summary>
        /// Returns a new array on each call, with one entry for each Label constant in declaration
        /// order.
        /// </summary>
        public static Function[] CreateN1272AFunctionSet(DeviceCapacitanceSelectorFunctionSet cmaFunctions)
        {
            return new Function[]
            {
 				new Function(Label.ApplyN1272ACorrection, new ApplyN1272ACorrectionFunctionImplementation(cmaFunctions.ApplyCorrection)),
                new Function(Label.GetN1272ABiasDelay, new GetN1272ABiasDelayFunctionImplementation(cmaFunctions.GetBiasDelay)),
                new Function(Label.GetN1272AMfCmu, new GetN1272AMfCmuFunctionImplementation(cmaFunctions.GetMfCmu)),
                new Function(Label.GetN1272ASmu, new GetN1272ASmuFunctionImplementation(cmaFunctions.GetSmu)),
                new Function(Label.GetN1272AHvSmu, new GetN1272AHvSmuFunctionImplementation(cmaFunctions.GetHvSmu))
            };
        }
    }
}
