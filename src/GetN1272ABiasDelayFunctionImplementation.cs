/*
 * Exposes a script function with no arguments that returns the double produced by an injected
 * delegate as a NumericType. Signature checks use the base class helpers. A NlsException from the
 * delegate surfaces as a FunctionAbendException around a ProgramAbendException, so the caller sees
 * a function abend rather than the raw error.
 */
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;
using System;

namespace Agilent.B1500.Test.Bench
{
    public class GetN1272ABiasDelayFunctionImplementation : N1272AFunctionImplementation
    {
        protected Func<double> getBiasDelay;

        /// <summary>
        /// A null delegate is rejected here rather than at evaluation time.
        /// </summary>
        public GetN1272ABiasDelayFunctionImplementation(Func<double> getBiasDelay)
        {
            Throw.ForNull(getBiasDelay);
            this.getBiasDelay = getBiasDelay;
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
                return new NumericType(getBiasDelay());
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        /// <summary>
        /// Reports NumericType only for an empty type list; any other list makes AssertNoArgument
        /// throw first.
        /// </summary>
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
