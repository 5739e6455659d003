/*
 * Pairs the unit translator with the SMU monitor range translator, which map B1500A-style
 * parameters onto Ag415xC ones; each property read returns a new translator instance.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Test.Bench
{
    public class Ag415xCFromB1500AParameterTranslatorSet : IParameterTranslatorSet
    {
        public IUnitTranslator Unit
        {
            get
            {
                return new Ag415xCFromB1500AUnitTranslator();
            }
        }

        public ISmuMonitorSetupTranslator SmuMonitorSetup
        {
            get
            {
                return new Ag415xCFromB1500ASmuMonitorSetupTranslator();
            }
        }
    }
}
