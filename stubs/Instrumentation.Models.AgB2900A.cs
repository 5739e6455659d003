// Stand-in for the B2900A source/measure instrument's model library: its setup context, resources and translator query.
using System;
using Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives
{
    // QueryTranslatorSet asks the query that was set, for setups written for another model.
    public static class Setup
    {
        private static TranslatorSetQuery query;

        public delegate IParameterTranslatorSet TranslatorSetQuery(string model);

        public static SetupContext GlobalContext { get; } = new SetupContext(() => "B2900A", i => SmuDescriptor.Parse("SMU" + i));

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

namespace Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface
{
    public class SmuQualifier : ResourceQualifier { }
    public class HpSmuQualifier : SmuQualifier { }
    public class Hp2910SmuQualifier : SmuQualifier { }
    public class NullSmuQualifier : ResourceQualifier { }

    // "SMU<n>" or "SMU<n>:<kind>", kind one of HP, HP2910.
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
                case "HP2910": return new SmuDescriptor(new Hp2910SmuQualifier(), number, kind);
                default: throw new ArgumentException("Not an SMU name: " + name);
            }
        }
    }
}
