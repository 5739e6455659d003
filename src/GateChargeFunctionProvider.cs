/*
 * Builds the gate-charge script functions, pairing each name constant in Label with its
 * implementation object. Every implementation receives the same aborting delegate, and only
 * performQg also receives the targeting delegate. A new array is returned on each call.
 */
using Agilent.B1500.Scripting;
using System;

namespace Agilent.B1500.Test.Bench
{
    public class GateChargeFunctionProvider
    {
        /// <summary>
        /// These name strings are passed as the first Function argument, one for each
        /// implementation in CreateGateChargeFunctionSet.
        /// </summary>
        public class Label
        {
            public const string GetQgAdapter = "getQgAdapter";

            public const string GetQg = "getQg";

            public const string SetQg = "setQg";

            public const string ListQg = "listQg";

            public const string PerformQg = "performQg";

            public const string ThrowQg = "throwQg";
        }

        public static Function[] CreateGateChargeFunctionSet(Func<bool> aborting, Func<string> targeting)
        {
            return new Function[]
            {
                new Function(Label.GetQgAdapter, new GetQgAdapterFunctionImplementation(aborting)),
                new Function(Label.GetQg, new GetQgFunctionImplementation(aborting)),
                new Function(Label.SetQg, new SetQgFunctionImplementation(aborting)),
                new Function(Label.ListQg, new ListQgFunctionImplementation(aborting)),
                new Function(Label.PerformQg, new PerformQgFunctionImplementation(aborting, targeting)),
                new Function(Label.ThrowQg, new ThrowQgFunctionImplementation(aborting))
            };
        }
    }
}
