/*
 * Sealed subclass that adds no behaviour; it only hands its unit delegate to the base constructor.
 */
using Agilent.B1500.DataModels;
using System;

namespace Agilent.B1500.Test.Bench
{
    public sealed class GetN1272AHvSmuFunctionImplementation : GetN1272AUnitFunctionImplementation
    {
        public GetN1272AHvSmuFunctionImplementation(Func<IDescriptor> getUnit) : base(getUnit)
        {
            return;
        }
    }
}
