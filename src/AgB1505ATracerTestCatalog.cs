/*
 * Registers the B1505A tracer test providers: one IV tracer provider, passed to the base catalog
 * when it is constructed.
 */
using Agilent.B1500.Test.Methods.TracerTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB1505ATracerTestCatalog : TracerTestCatalog
    {
        public AgB1505ATracerTestCatalog()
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
