using System;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public abstract partial class GateChargeFunctionImplementation
    {
        /// <summary>
        /// Accepts exactly one argument, a string; anything else is a signature mismatch.
        /// </summary>
        protected static void AssertArguments(ScriptDataType[] args, out StringType a0)
        {
            if (null == args || args.Length != 1)
                throw new FunctionSignatureMismatchException();
            a0 = args[0] as StringType;
            if (null == a0)
                throw new FunctionSignatureMismatchException();
        }

        /// <summary>
        /// Accepts exactly two arguments, a string then a numeric, in that order.
        /// </summary>
        protected static void AssertArguments(ScriptDataType[] args, out StringType a0, out NumericType a1)
        {
            if (null == args || args.Length != 2)
                throw new FunctionSignatureMismatchException();
            a0 = args[0] as StringType;
            a1 = args[1] as NumericType;
            if (null == a0 || null == a1)
                throw new FunctionSignatureMismatchException();
        }
    }
}
