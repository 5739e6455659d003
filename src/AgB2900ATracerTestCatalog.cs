/*
 * Builds the B2900A tracer test catalog from a single provider array holding only the AgB2900A IV
 * tracer provider.
 */
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.AgB2900A;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900ATracerTestCatalog : TracerTestCatalog
    {
        public AgB2900ATracerTestCatalog()
            : base( CreateProviders() )
        {
        }

        private static TracerTestProvider[] CreateProviders()
        {

            // Adding a tracer test kind for this family means appending its provider here.
            return new TracerTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestProvider()
                 };
        }
    }
}
