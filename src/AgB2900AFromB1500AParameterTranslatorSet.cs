/*
 * Pairs the unit translator with the SMU monitor range translator, which map B1500A-style
 * parameters to B2900A ones; each property read creates a new translator.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900AFromB1500AParameterTranslatorSet : IParameterTranslatorSet
    {
        public IUnitTranslator Unit
        {
            get
            {
                return new AgB2900AFromB1500AUnitTranslator();
            }
        }

        public ISmuMonitorSetupTranslator SmuMonitorSetup
        {
            get
            {
                return new AgB2900AFromB1500ASmuMonitorSetupTranslator();
            }
        }
    }
}
