/*
 * Builds the B2900A setup plugin group by wrapping each setup plugin provider in its own
 * PluginSocketProvider and handing the caller's name plus two socket arrays, natives and
 * importables, to the PrimitiveTestPluginProviderGroup base constructor. Both arrays hold the same
 * five kinds in the same order: four AgB2900A-specific setups and the shared matrix setup.
 */
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900APrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        /// <summary>
        /// The name goes to the base unchanged; both static factories run first, so neither can
        /// depend on instance state.
        /// </summary>
        public AgB2900APrimitiveTestPluginProviderGroup( string name )
            : base( name, CreateNatives(), CreateImportables() )
        {
        }

        private static PluginSocketProvider[] CreateNatives()
        {

            // Keep this order in step with AgB2900APrimitiveTestCatalog, which lists the matching
            // test providers in the same sequence.
            return new PluginSocketProvider[]
               {
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.MultiChannelIvSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvListSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvtSamplingTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestSetupPluginProvider())
               };
        }

        private static PluginSocketProvider[] CreateImportables()
        {
            // Mirrors CreateNatives type for type, but each socket and inner provider is a
            // separate object from its native counterpart.
            return new PluginSocketProvider[]
               {
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.MultiChannelIvSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvListSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A.IvtSamplingTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestSetupPluginProvider())
               };
        }
    }
}
