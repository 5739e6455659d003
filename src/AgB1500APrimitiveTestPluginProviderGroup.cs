/*
 * Builds the named plugin provider group for B1500A primitive test setups. Static helpers create
 * the native and importable socket arrays while the base constructor call is evaluated, so they
 * can rely on no instance state. Each setup plugin provider is wrapped in its own
 * PluginSocketProvider.
 */
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB1500APrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        public AgB1500APrimitiveTestPluginProviderGroup(string name)
            : base(name, CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// The natives list all eight shared setup plugins, in the same kinds and order as the
        /// B1500A primitive test catalog.
        /// </summary>
        private static PluginSocketProvider[] CreateNatives()
        {
            var natives = new PluginSocketProvider[]
            {
                new PluginSocketProvider(new IvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new MultiChannelIvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvListSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvtSamplingTestSetupPluginProvider()),
                new PluginSocketProvider(new CvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new SpguControlTestSetupPluginProvider()),
                new PluginSocketProvider(new MatrixTestSetupPluginProvider()),
                new PluginSocketProvider(new VersatileTestSetupPluginProvider()),
            };

            return natives;
        }

        /// <summary>
        /// The importables repeat the same eight setup plugins as new instances. A new test kind
        /// must be added to both arrays if it is to appear in both lists, and to the matching
        /// catalog as well.
        /// </summary>
        private static PluginSocketProvider[] CreateImportables()
        {
            var importables = new PluginSocketProvider[]
            {
                new PluginSocketProvider(new IvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new MultiChannelIvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvListSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new IvtSamplingTestSetupPluginProvider()),
                new PluginSocketProvider(new CvSweepTestSetupPluginProvider()),
                new PluginSocketProvider(new SpguControlTestSetupPluginProvider()),
                new PluginSocketProvider(new MatrixTestSetupPluginProvider()),
                new PluginSocketProvider(new VersatileTestSetupPluginProvider()),
            };

            return importables;
        }
    }
}
