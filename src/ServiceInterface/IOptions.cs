/*
 * Interface giving the bench's tracer test options through one read-only property.
 */
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    public interface IOptions
    {
        ITracerTestOptions TracerTestOptions { get; }
    }
}
