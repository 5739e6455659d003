/*
 * Abstract base for script functions that read from a test info object; it keeps that object and
 * offers argument checks that throw FunctionSignatureMismatchException on a bad call.
 */
using System;

using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    public abstract class TestInfoFunctionImplementation : IFunctionImplementation
    {
        protected ITestInfo info;

        protected TestInfoFunctionImplementation(ITestInfo info)
        {
            Throw.ForNull(info);

            this.info = info;
        }

        public abstract void TestEvaluation(Type[] types);

        public abstract ScriptDataType DoTypedEvaluation(ScriptDataType[] args);

        public abstract Type GetTypedEvaluationType(Type[] types);

        public abstract Type[] GetPossibleTypedEvaluationTypes();

        protected static void AssertSingleArgument(Type[] types, Type type)
        {
            // Passes only for exactly one type equal to the given type; null, empty, two types or
            // a different type all throw.
            if (types != null && types.Length == 1 && types[0] == type)
            {
                return;
            }
            throw new FunctionSignatureMismatchException();
        }

        protected static StringType AssertSingleStringArgument(ScriptDataType[] args)
        {
            if (args == null || args.Length != 1)
            {
                throw new FunctionSignatureMismatchException();
            }

            // The single argument must be a StringType; anything else, null included, throws.
            StringType s = args[0] as StringType;
            if (s == null)
            {
                throw new FunctionSignatureMismatchException();
            }

            return s;
        }

        /// <summary>
        /// Both overloads accept only a non-null empty array; a null array counts as a mismatch.
        /// </summary>
        protected static void AssertNoArgument(Type[] types)
        {
            if (types == null || types.Length != 0)
            {
                throw new FunctionSignatureMismatchException();
            }
        }

        protected static void AssertNoArgument(ScriptDataType[] args)
        {
            if (args == null || args.Length != 0)
            {
                throw new FunctionSignatureMismatchException();
            }
        }
    }
}
