/*
 * Registers the primitive test providers for the B1500A. The native and importable lists are both
 * passed to the base catalog at construction.
 */
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB1500APrimitiveTestCatalog : PrimitiveTestCatalog
    {
        public AgB1500APrimitiveTestCatalog()
            : base(CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// All eight shared primitive test kinds are native here.
        /// </summary>
        private static PrimitiveTestProvider[] CreateNatives()
        {
            var natives = new PrimitiveTestProvider[]
            {
                new IvSweepTestProvider(),
                new MultiChannelIvSweepTestProvider(),
                new IvListSweepTestProvider(),
                new IvtSamplingTestProvider(),
                new CvSweepTestProvider(),
                new SpguControlTestProvider(),
                new MatrixTestProvider(),
                new VersatileTestProvider(),
            };

            return natives;
        }

        /// <summary>
        /// The importable list names the same eight kinds in the same order. It builds separate
        /// instances, so the two arrays share no provider objects, and a new test kind has to be
        /// added to each array where it should appear.
        /// </summary>
        private static PrimitiveTestProvider[] CreateImportables()
        {
            var importables = new PrimitiveTestProvider[]
            {
                new IvSweepTestProvider(),
                new MultiChannelIvSweepTestProvider(),
                new IvListSweepTestProvider(),
                new IvtSamplingTestProvider(),
                new CvSweepTestProvider(),
                new SpguControlTestProvider(),
                new MatrixTestProvider(),
                new VersatileTestProvider(),
            };

            return importables;
        }
    }
}
