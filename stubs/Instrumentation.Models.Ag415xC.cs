// Stand-in for the 415xC analyzer instrument's model library: its setup context, resources and translator query.
using System;
using Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives
{
    // QueryTranslatorSet asks the query that was set, for setups written for another model.
    public static class Setup
    {
        private static TranslatorSetQuery query;

        public delegate IParameterTranslatorSet TranslatorSetQuery(string model);

        public static SetupContext GlobalContext { get; } = new SetupContext(() => "4156C", i => SmuDescriptor.Parse("SMU" + i));

        public static void SetTranslatorSetQuery(TranslatorSetQuery query)
        {
            Setup.query = query;
        }

        public static IParameterTranslatorSet QueryTranslatorSet(string model)
        {
            return query == null ? new DefaultParameterTranslatorSet() : query(model);
        }
    }

    public class DefaultParameterTranslatorSet : IdentityParameterTranslatorSet
    {
        public DefaultParameterTranslatorSet() : base(SmuDescriptor.Parse)
        {
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface
{
    public class SmuQualifier : ResourceQualifier { }
    public class HpSmuQualifier : SmuQualifier { }
    public class HrSmuQualifier : SmuQualifier { }
    public class MpSmuQualifier : SmuQualifier { }
    public class VsuQualifier : ResourceQualifier { }
    public class VmuQualifier : ResourceQualifier { }
    public class GnduQualifier : ResourceQualifier { }
    public class SpguQualifier : ResourceQualifier { }
    public class HvSpguQualifier : ResourceQualifier { }

    // "SMU<n>" or "SMU<n>:<kind>", kind one of HP, HR, MP.
    public class SmuDescriptor : ResourceDescriptor
    {
        public SmuDescriptor(ResourceQualifier qualifier, int number, string kind)
            : base(qualifier, kind == "" ? "SMU" + number : "SMU" + number + ":" + kind)
        {
        }

        public static ResourceDescriptor Parse(string name)
        {
            string kind;
            int number = ParseSmuName(name, out kind);
            switch (kind)
            {
                case "": return new SmuDescriptor(new SmuQualifier(), number, kind);
                case "HP": return new SmuDescriptor(new HpSmuQualifier(), number, kind);
                case "HR": return CreateHr(number);
                case "MP": return new SmuDescriptor(new MpSmuQualifier(), number, kind);
                default: throw new ArgumentException("Not an SMU name: " + name);
            }
        }

        public static ResourceDescriptor CreateHr(int number)
        {
            return new SmuDescriptor(new HrSmuQualifier(), number, "HR");
        }
    }
}
