/*
 * Builds the script function set holding one abortable "sleep" function, and passes the caller's
 * abort callback through to its implementation.
 */
using System;
using Agilent.B1500.Scripting;

namespace Agilent.B1500.Test.Bench
{
    public class AbortableFunctionProvider
    {
        public static Function[] CreateFunctionSet(Func<bool> isAborting)
        {
            Function[] functionSet = new[]
            {
                new Function(Label.Sleep, new SleepFunctionImplementation(isAborting)),
            };

            return functionSet;
        }

        public class Label
        {
            /// <summary>
            /// Name that scripts use to call the sleep function.
            /// </summary>
            public static readonly string Sleep = "sleep";
        }
    }
}
