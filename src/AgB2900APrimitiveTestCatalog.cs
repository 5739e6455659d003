/*
 * Builds the primitive test catalog for the B2900A family by passing two provider arrays, natives
 * and importables, to the PrimitiveTestCatalog base constructor. Both arrays list the same five
 * providers in the same order: four from the AgB2900A namespace and the shared MatrixTestProvider.
 */
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900APrimitiveTestCatalog : PrimitiveTestCatalog
    {

        public AgB2900APrimitiveTestCatalog()
            : base( CreateNatives(), CreateImportables() )
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists;
        /// every call builds new provider objects.
        /// </summary>
        private static PrimitiveTestProvider[] CreateNatives()
        {

            return new PrimitiveTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.MultiChannelIvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvListSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvtSamplingTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestProvider()

                 };
        }

        /// <summary>
        /// Lists the same provider types as CreateNatives but creates its own instances, so the two
        /// arrays share no provider object.
        /// </summary>
        private static PrimitiveTestProvider[] CreateImportables()
        {

            return new PrimitiveTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.MultiChannelIvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvListSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvtSamplingTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestProvider()
                 };
        }
    }
}
