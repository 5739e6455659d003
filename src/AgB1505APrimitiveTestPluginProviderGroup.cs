/*
 * Builds the named plugin provider group for B1505A primitive test setups and wraps each setup
 * plugin provider in a socket. The native and importable arrays come from static helpers that are
 * evaluated in the base constructor call. Unlike the other groups shown, this class is internal.
 */
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench
{
    internal class AgB1505APrimitiveTestPluginProviderGroup : PrimitiveTestPluginProviderGroup
    {
        public AgB1505APrimitiveTestPluginProviderGroup(string name)
            : base(name, CreateNatives(), CreateImportables())
        {
        }

        /// <summary>
        /// Six native setup plugins, matching the B1505A catalog's native list; there is no SPGU
        /// control or matrix plugin.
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
                new PluginSocketProvider(new VersatileTestSetupPluginProvider()),
            };

            return natives;
        }

        /// <summary>
        /// All eight setup plugins are importable, including SPGU control and matrix, which have no
        /// native entry.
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
