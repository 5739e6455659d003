/*
 * Builds the E5270B setup plugin group by wrapping setup plugin providers in PluginSocketProvider
 * objects and passing the caller's name with a natives array and an importables array to the
 * PrimitiveTestPluginProviderGroup base. The importables array is larger than the natives array:
 * it repeats the four native kinds and adds shared IVT sampling, CV sweep, SPGU control and
 * versatile setups. Unlike the matching test catalog, the importable IV list and multichannel
 * setups here come from the AgE5270B namespace.
 */
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgE5270BPrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        public AgE5270BPrimitiveTestPluginProviderGroup( string name )
            : base( name, CreateNatives(), CreateImportables() )
        {
        }

        private static PluginSocketProvider[] CreateNatives()
        {

            // Four natives, in the same order as the native test providers in
            // AgE5270BPrimitiveTestCatalog.
            return new PluginSocketProvider[]
               {
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.MultiChannelIvSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvListSweepTestSetupPluginProvider()),
                    new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestSetupPluginProvider())

               };
        }

        private static PluginSocketProvider[] CreateImportables()
        {

            // Eight importables: the three AgE5270B-specific setups first, then five from the
            // shared namespace, with matrix placed before versatile rather than after the AgE5270B
            // entries as in the natives.
            return new PluginSocketProvider[]
               {
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.MultiChannelIvSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B.IvListSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.IvtSamplingTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.CvSweepTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.SpguControlTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.MatrixTestSetupPluginProvider()),
                     new PluginSocketProvider(new Agilent.B1500.Test.Methods.PrimitiveTest.VersatileTestSetupPluginProvider())
                   
               };
        }
    }
}
