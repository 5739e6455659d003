/*
 * Registers the B1500A tracer test providers. The catalog holds a single IV tracer provider,
 * created when the catalog is constructed.
 */
using Agilent.B1500.Test.Methods.TracerTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB1500ATracerTestCatalog : TracerTestCatalog
    {
        public AgB1500ATracerTestCatalog()
            : base(CreateProviders())
        {
        }

        private static TracerTestProvider[] CreateProviders()
        {
            return new TracerTestProvider[]
            {
                new IvTracerTestProvider(),
            };
        }
    }
}
