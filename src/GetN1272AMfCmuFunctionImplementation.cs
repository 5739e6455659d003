/*
 * Sealed subclass with no behaviour of its own; all evaluation logic lives in the base class.
 */
using Agilent.B1500.DataModels;
using System;

namespace Agilent.B1500.Test.Bench
{
    public sealed class GetN1272AMfCmuFunctionImplementation : GetN1272AUnitFunctionImplementation
    {
        public GetN1272AMfCmuFunctionImplementation(Func<IDescriptor> getUnit) : base(getUnit)
        {
            return;
        }
    }
}
