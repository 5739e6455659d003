/*
 * Registers the primitive test providers for Ag415xC. It builds a short native list and a longer
 * importable list, and both go to the base catalog at construction.
 */
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Ag415xCTests = Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;

namespace Agilent.B1500.Test.Bench
{
    public class Ag415xCPrimitiveTestCatalog : PrimitiveTestCatalog
    {
        public Ag415xCPrimitiveTestCatalog()
            : base(CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// The native tests are the Ag415xC-specific IV sweep and IV-t sampling providers plus the
        /// shared matrix provider.
        /// </summary>
        private static PrimitiveTestProvider[] CreateNatives()
        {
            var natives = new PrimitiveTestProvider[]
            {
                new Ag415xCTests.IvSweepTestProvider(),
                new Ag415xCTests.IvtSamplingTestProvider(),
                new MatrixTestProvider(),
            };

            return natives;
        }

        /// <summary>
        /// The importables add the shared IV list, multi-channel, CV, SPGU control and versatile
        /// providers to the three native kinds. Every entry is a new instance, so this array shares
        /// no provider objects with the native one.
        /// </summary>
        private static PrimitiveTestProvider[] CreateImportables()
        {
            var importables = new PrimitiveTestProvider[]
            {
                new Ag415xCTests.IvSweepTestProvider(),
                new Ag415xCTests.IvtSamplingTestProvider(),
                new MatrixTestProvider(),
                new IvListSweepTestProvider(),
                new MultiChannelIvSweepTestProvider(),
                new CvSweepTestProvider(),
                new SpguControlTestProvider(),
                new VersatileTestProvider(),
            };

            return importables;
        }
    }
}
