// Stand-in for the B220xA switching matrix instrument's model library: its input resources and library lifecycle.
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Functions
{
    public static class MatrixPresetManager
    {
        public static void Terminate() { }
        public static void Reset() { }
        public static void Sync() { }
    }

    public static class MatrixConfigurationManager
    {
        public static void Terminate() { }
        public static void Restore() { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB220xA.Primitives.ServiceInterface
{
    public class SwmInputResourceQualifier : ResourceQualifier { }
    public class SwmCoaxialInputResourceQualifier : SwmInputResourceQualifier { }
    public class SwmTriaxialInputResourceQualifier : SwmInputResourceQualifier { }
}
