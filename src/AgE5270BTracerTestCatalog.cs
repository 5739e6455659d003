/*
 * Builds the E5270B tracer test catalog from a single provider array holding only the AgE5270B IV
 * tracer provider.
 */
using Agilent.B1500.Test.Methods.TracerTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgE5270BTracerTestCatalog : TracerTestCatalog
    {
        public AgE5270BTracerTestCatalog()
            : base( CreateProviders() )
        {
        }

        private static TracerTestProvider[] CreateProviders()
        {

            return new TracerTestProvider[]
                 {
                    new Agilent.B1500.Test.Methods.TracerTest.AgE5270B.IvTracerTestProvider()
                 };
        }
    }
}
