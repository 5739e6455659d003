/*
 * Looks up a current or voltage monitor range by name and swaps a few specific ranges for larger
 * ones. Any other range it finds passes through unchanged.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.SmuRanging;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Bench
{
    public class Ag415xCFromB1500ASmuMonitorSetupTranslator : ISmuMonitorSetupTranslator
    {
        public IDescriptor TranslateImRange(string value)
        {
            IDescriptor current = IBoundary.FindInSet(value);

            // A name that is not in the set yields null rather than an exception.
            if (current == null)
            {
                return null;
            }

            // Only the 1 pA current range is replaced, and it becomes 10 pA.
            if (current.Equals(IBoundary.I1pA))
            {
                return IBoundary.I10pA;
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

            // 500 mV is raised to 2 V and 5 V is raised to 20 V. Every other voltage range is
            // returned as found.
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
