// Stand-in for the host program's GPIB interface library: the interface name, masked addresses and the plug-in.
using System.Collections.Generic;
using Agilent.B1500.GpibInterface.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.GpibInterface
{
    public static class GpibInterfaceModule
    {
        private static readonly List<int> maskedAddresses = new List<int>();

        public static string InterfaceName { get; private set; }

        public static IList<int> MaskedAddresses
        {
            get { return maskedAddresses.AsReadOnly(); }
        }

        public static void PresetInterfaceName(string name)
        {
            InterfaceName = name;
        }

        public static void ClearAddressMask()
        {
            maskedAddresses.Clear();
        }

        public static void MaskAddress(B1500AddressException address)
        {
            maskedAddresses.Add(address.Address);
        }
    }

    public class GpibInterfacePluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.GpibInterface.ServiceInterface
{
    public class B1500AddressException : NlsException
    {
        public B1500AddressException(int address) : base("GPIB address in use by the analyzer: " + address)
        {
            Address = address;
        }

        public int Address { get; private set; }
    }
}
