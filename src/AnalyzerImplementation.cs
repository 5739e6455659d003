/*
 * Script function that takes no arguments and returns the mainframe model name as a StringType.
 * The type-check members accept only an empty, non-null type list and always report StringType as
 * the result type; DoTypedEvaluation then reads the model name on each call.
 */
using System;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods;

namespace Agilent.B1500.Test.Bench
{
    public class AnalyzerImplementation : IFunctionImplementation
    {
        public void TestEvaluation( Type[] types )
        {
            AssertNoArgument( types );
        }

        public ScriptDataType DoTypedEvaluation( ScriptDataType[] args )
        {
            // Null or empty args are both accepted here; any argument at all is a signature
            // mismatch.
            if ( null != args && args.Length > 0 )
                throw new FunctionSignatureMismatchException();
            return GetReturnValue();
        }

        public Type GetTypedEvaluationType( Type[] types )
        {
            AssertNoArgument( types );
            return typeof( StringType );
        }

        public Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] { typeof( StringType ) };
        }

        private void AssertNoArgument( Type[] types )
        {
            // Unlike DoTypedEvaluation, a null types array is rejected here; only a non-null
            // zero-length array passes.
            if ( null != types && 0 == types.Length )
                return;
            throw new FunctionSignatureMismatchException();
        }

        //////////////////////////////////////////////////////////////////////////
        //
        //        S p e c i f i c   M e t h o d s
        //
        //////////////////////////////////////////////////////////////////////////

        private static ScriptDataType GetReturnValue()
        {
            // Queried at every evaluation rather than cached, so a change in the reported model
            // shows up on the next call.
            return new StringType( TestSetupContext.GetMainFrameModelName() );
        }
    }
}
