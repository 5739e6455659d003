// Stand-in for the host program's command interface library: the command plug-in provider.
using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.CommandInterface
{
    public class CommandInterfacePluginProvider : PluginProvider
    {
    }
}
