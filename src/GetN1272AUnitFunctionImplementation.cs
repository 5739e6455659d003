/*
 * Shared base for script functions with no arguments that return an instrument unit descriptor.
 * DoTypedEvaluation reads the descriptor from the injected delegate and treats a null descriptor,
 * or one whose ToString is empty, as an unassigned unit. Otherwise it returns the descriptor
 * wrapped in a DescriptorType. A NlsException is converted to a function abend.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using System;

namespace Agilent.B1500.Test.Bench
{
    public abstract class GetN1272AUnitFunctionImplementation : N1272AFunctionImplementation
    {
        protected Func<IDescriptor> getUnit;

        public GetN1272AUnitFunctionImplementation(Func<IDescriptor> getUnit)
        {
            Throw.ForNull(getUnit);
            this.getUnit = getUnit;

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
                IDescriptor desc = getUnit();
                // A descriptor whose string form is empty is treated like a missing one and raises
                // the not-assigned exception.
                if ((desc == null) || (desc.ToString().Length == 0))
                    throw new DeviceCapacitanceSelectorUnitNotAssignedException();

                return new DescriptorType(desc);
            }
            catch (NlsException e)
            {
                throw new FunctionAbendException(new ProgramAbendException(e));
            }
        }

        /// <summary>
        /// Matches the DescriptorType that DoTypedEvaluation returns.
        /// </summary>
        public override Type GetTypedEvaluationType(Type[] types)
        {
            AssertNoArgument(types);
            return typeof(DescriptorType);
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[]
                { };
        }
        #endregion
    }
}
