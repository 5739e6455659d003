/*
 * Registers the B1505A primitive test providers with the base catalog as native and importable
 * lists.
 */
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB1505APrimitiveTestCatalog : PrimitiveTestCatalog
    {
        public AgB1505APrimitiveTestCatalog()
            : base(CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// There are six native kinds; unlike the B1500A catalog, SPGU control and matrix are left
        /// out.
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
                new VersatileTestProvider(),
            };

            return natives;
        }

        /// <summary>
        /// The importables hold all eight kinds, so SPGU control and matrix tests appear only in
        /// this list. These instances are separate from the native ones.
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
