/*
 * Looks up a monitor range by name and replaces four low current ranges and two voltage ranges
 * with larger ones. Names that are not found yield null, and all other ranges pass through
 * unchanged.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.SmuRanging;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900AFromB1500ASmuMonitorSetupTranslator : ISmuMonitorSetupTranslator
    {
        public IDescriptor TranslateImRange(string value)
        {
            IDescriptor current = IBoundary.FindInSet(value);

            if (current == null)
            {
                return null;
            }

            // The four current ranges 1 pA, 10 pA, 100 pA and 1 nA all map to 10 nA. For example,
            // a 100 pA request comes back as 10 nA, while 10 nA and above return as found.
            if (current.Equals(IBoundary.I1pA))
            {
                return IBoundary.I10nA;
            }

            if (current.Equals(IBoundary.I10pA))
            {
                return IBoundary.I10nA;
            }

            if (current.Equals(IBoundary.I100pA))
            {
                return IBoundary.I10nA;
            }

            if (current.Equals(IBoundary.I1nA))
            {
                return IBoundary.I10nA;
            }

            return current;
        }

        public IDescriptor TranslateVmRange(string value)
        {
            IDescriptor current = VBoundary.FindInSet(value);

            if (current == null)
            {
                return null;
            }

            // The voltage mapping matches the Ag415xC translator: 500 mV becomes 2 V and 5 V
            // becomes 20 V.
            if (current.Equals(VBoundary.V500mV))
            {
                return VBoundary.V2V;
            }

            if (current.Equals(VBoundary.V5V))
            {
                return VBoundary.V20V;
            }

            return current;
        }
    }
}
