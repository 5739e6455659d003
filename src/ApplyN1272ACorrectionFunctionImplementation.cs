/*
 * Exposes a script function with no arguments whose value is the int returned by an injected
 * delegate, wrapped as a NumericType. Argument checks come from the N1272AFunctionImplementation
 * base. A NlsException raised by the delegate is rethrown as a FunctionAbendException wrapping a
 * ProgramAbendException.
 */
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;
using System;

namespace Agilent.B1500.Test.Bench
{
    public class ApplyN1272ACorrectionFunctionImplementation : N1272AFunctionImplementation
    {
        protected Func<int> applyCorrection;

        /// <summary>
        /// Throw.ForNull rejects a missing delegate when the object is built, so DoTypedEvaluation
        /// can call it without checking.
        /// </summary>
        public ApplyN1272ACorrectionFunctionImplementation(Func<int> applyCorrection)
        {
            Throw.ForNull(applyCorrection);
            this.applyCorrection = applyCorrection;
        }

        #region IFunctionImplementation
        public override void TestEvaluation(Type[] types)
        {
            AssertNoArgument(types);
        }

        public override ScriptDataType DoTypedEvaluation(ScriptDataType[] args)
        {
            AssertNoArgument(args);

            try
            {
                // Any exception from the delegate other than NlsException passes through
                // unchanged.
                return new NumericType(applyCorrection());
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(NumericType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[]
                { };
        }
        #endregion
    }
}
