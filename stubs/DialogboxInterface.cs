// Stand-in for the host program's dialog box interface library: the message box plug-in provider.
using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.DialogboxInterface
{
    public class MessageboxInterfacePluginProvider : PluginProvider
    {
    }
}
