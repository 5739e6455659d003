/*
 * Builds the E5270B primitive test catalog from a natives array and an importables array passed to
 * the PrimitiveTestCatalog base. The two lists differ: natives use the AgE5270B sweep providers,
 * while importables mix one AgE5270B provider with shared ones.
 */
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgE5270BPrimitiveTestCatalog : PrimitiveTestCatalog
    {

        public AgE5270BPrimitiveTestCatalog()
            : base( CreateNatives(), CreateImportables() )
        {
        }

        private static PrimitiveTestProvider[] CreateNatives()
        {

            // Four natives: three AgE5270B-specific sweep providers followed by the shared matrix
            // provider.
            return new PrimitiveTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.MultiChannelIvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvListSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestProvider()
                 };
        }

        private static PrimitiveTestProvider[] CreateImportables()
        {

            // Five importables, ordered differently from the natives: only the IV sweep comes from
            // AgE5270B, the list and multichannel sweeps come from the shared PrimitiveTest
            // namespace, and VersatileTestProvider appears only in this list.
            return new PrimitiveTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.IvListSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.MultiChannelIvSweepTestProvider(),
                    new Agilent.B1500.Test.Methods.PrimitiveTest.VersatileTestProvider()

                 };
        }
    }
}
