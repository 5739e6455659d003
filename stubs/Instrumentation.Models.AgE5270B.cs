// Stand-in for the E5270B analyzer instrument's model library: its setup context and resources.
using Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives
{
    public static class Setup
    {
        public static SetupContext GlobalContext { get; } = new SetupContext(() => "E5270B", i => new ResourceDescriptor(new SmuQualifier(), "SMU" + i));
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface
{
    public class SmuQualifier : ResourceQualifier { }
    public class HpSmuQualifier : SmuQualifier { }
    public class HrSmuQualifier : SmuQualifier { }
    public class MpSmuQualifier : SmuQualifier { }
    public class AsHrSmuQualifier : HrSmuQualifier { }
    public class GnduQualifier : ResourceQualifier { }
    public class NullSmuQualifier : ResourceQualifier { }
}
