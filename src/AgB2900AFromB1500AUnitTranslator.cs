/*
 * Converts a B1500A unit name into a B2900A SMU descriptor. The name is parsed with B1500A syntax
 * only to check that it names an SMU, and then the same string is reparsed with B2900A syntax.
 */
using System;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using B1500SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.SmuDescriptor;
using B2900SmuDescriptor = Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface.SmuDescriptor;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900AFromB1500AUnitTranslator : IUnitTranslator
    {
        public ResourceDescriptor Translate(string unit)
        {
            ResourceDescriptor d = B1500SmuDescriptor.Parse(unit);

            if (d.Qualifier.Fulfills(new SmuQualifier()))
            {
                return B2900SmuDescriptor.Parse(unit);
            }

            // Units that are not SMUs throw ArgumentException. Unlike the Ag415xC translator, HR
            // SMUs get no special case here.
            throw new ArgumentException();
        }
    }
}
