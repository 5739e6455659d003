/*
 * Converts a B1500A unit name into an Ag415xC SMU descriptor. The name is first parsed with B1500A
 * syntax. An HR SMU is rebuilt from its number alone, other SMUs are reparsed with Ag415xC syntax,
 * and units that are not SMUs are rejected.
 */
using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using B1500SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;
using Ag415xCSmuDescriptor = Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface.SmuDescriptor;

namespace Agilent.B1500.Test.Bench
{
    public class Ag415xCFromB1500AUnitTranslator : IUnitTranslator
    {
        public ResourceDescriptor Translate(string unit)
        {
            ResourceDescriptor d = B1500SmuDescriptor.Parse(unit);

            if (d.Qualifier.Fulfills(new SmuQualifier()))
            {
                if (d.Qualifier.Fulfills(new AsHrSmuQualifier()))
                {
                    // The cast relies on Parse having produced a B1500A SMU descriptor; only the
                    // number carries over.
                    return Ag415xCSmuDescriptor.CreateHr((d as B1500SmuDescriptor).Number);
                }

                return Ag415xCSmuDescriptor.Parse(unit);
            }

            // A unit whose qualifier does not fulfil the SMU qualifier throws ArgumentException.
            throw new ArgumentException();
        }
    }
}
