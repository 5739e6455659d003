/*
 * Builds the named plugin provider group for Ag415xC primitive test setups and wraps each setup
 * plugin provider in its own socket. Static helpers create the native and importable socket arrays
 * while the base constructor call is evaluated, so they cannot use instance state. The group
 * covers the same test kinds as the Ag415xC catalog, but the importables are in a different order.
 */
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Ag415xCTests = Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;

namespace Agilent.B1500.Test.Bench
{
    public class Ag415xCPrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        public Ag415xCPrimitiveTestPluginProviderGroup(string name)
            : base(name, CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// The native sockets hold the Ag415xC IV sweep and IV-t sampling setup plugins plus the
        /// shared matrix setup plugin.
        /// </summary>
        private static PluginSocketProvider[] CreateNatives()
        {
            var natives = new PluginSocketProvider[]
            {
                new PluginSocketProvider(new Ag415xCTests.IvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new Ag415xCTests.IvtSamplingTestSetupPluginProvider()),
                new PluginSocketProvider(new MatrixTestSetupPluginProvider()),
            };

            return natives;
        }

        /// <summary>
        /// The importable sockets hold eight setup plugins: the two Ag415xC-specific ones plus six
        /// shared ones. Each is a new instance, so the two arrays share no plugin objects.
        /// </summary>
        private static PluginSocketProvider[] CreateImportables()
        {
            var importables = new PluginSocketProvider[]
            {
                new PluginSocketProvider(new Ag415xCTests.IvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new Ag415xCTests.IvtSamplingTestSetupPluginProvider()),
                new PluginSocketProvider(new MultiChannelIvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvListSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new CvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new SpguControlTestSetupPluginProvider()),
                new PluginSocketProvider(new VersatileTestSetupPluginProvider()),
                new PluginSocketProvider(new MatrixTestSetupPluginProvider()),
            };

            return importables;
        }
    }
}
