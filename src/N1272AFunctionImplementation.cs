/*
 * Abstract base for script functions that take no arguments; the four IFunctionImplementation
 * members are left to subclasses. Its two AssertNoArgument overloads throw
 * FunctionSignatureMismatchException for a null or non-empty list, covering both type-checking
 * calls and evaluation calls.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using System;

namespace Agilent.B1500.Test.Bench
{
    public abstract class N1272AFunctionImplementation : IFunctionImplementation
    {
        protected N1272AFunctionImplementation()
        {
            return;
        }

        /// <summary>
        /// Null counts as a mismatch, not as an empty argument list.
        /// </summary>
        protected static void AssertNoArgument(Type[] types)
        {
            if ((types == null) || (types.Length != 0))
                throw new FunctionSignatureMismatchException();
        }

        protected static void AssertNoArgument(ScriptDataType[] args)
        {
            if ((args == null) || (args.Length != 0))
                throw new FunctionSignatureMismatchException();
        }

        #region IFunctionImplementation
        public abstract void TestEvaluation(Type[] types);
        public abstract ScriptDataType DoTypedEvaluation(ScriptDataType[] args);
        public abstract Type GetTypedEvaluationType(Type[] types);
        public abstract Type[] GetPossibleTypedEvaluationTypes();
        #endregion
    }
}
