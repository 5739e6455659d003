// Stand-in for the host program's instrument configuration library: one analyzer configuration whose controls are plain instrument stand-ins.
using System;
using System.IO;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Configuration
{
    // The settings of the stand-in analyzer that the host's part may set.
    public static class StandIn
    {
        public static SpaModel Model { get; set; } = SpaModel.Agb1500;
        public static bool Online { get; set; } = true;
        public static double[] Temperatures { get; set; } = { 25.0, 25.0 };

        internal static string ModelName
        {
            get
            {
                switch (Model)
                {
                    case SpaModel.Ag415xC: return "4156C";
                    case SpaModel.AgE5270B: return "E5270B";
                    case SpaModel.AgB2900A: return "B2900A";
                    case SpaModel.B1506A: return "B1506A";
                    case SpaModel.None:
                    case SpaModel.Agb1500:
                    case SpaModel.Agb1500_FourChannel:
                    case SpaModel.Agb1500_GnduByPass: return "B1500A";
                    default: return "B1505A";
                }
            }
        }
    }

    // Every configuration describes the one stand-in analyzer, so its controls are shared.
    public class SpaConfiguration
    {
        private static readonly ThermometerControl thermometer = new ThermometerControl();
        private static readonly PortControl port = new PortControl();
        private static readonly Calibration calibration = new Calibration();
        private static readonly StandbyChannelControl standby = new StandbyChannelControl();
        private static readonly ExternalResourceControlCollection external = new ExternalResourceControlCollection();
        private static readonly BusConfiguration bus = new BusConfiguration();
        private static readonly SmuZeroCancel zeroCancel = new SmuZeroCancel();

        // Null when the analyzer has no device capacitance selector.
        public static DeviceCapacitanceSelectorControl DeviceCapacitanceSelector { get; set; } = new DeviceCapacitanceSelectorControl();

        public IThermometerControl GetThermometerControl() { return thermometer; }
        public IPortControl GetPortControl() { return port; }
        public ICalibration GetCalibration() { return calibration; }
        public IStandbyChannelControl GetStandbyChannelControl() { return standby; }
        public IExternalResourceControlCollection GetExternalResourceControl() { return external; }
        public IDeviceCapacitanceSelectorControl GetDeviceCapacitanceSelectorControl() { return DeviceCapacitanceSelector; }
        public BusConfiguration GetBus() { return bus; }
        public SmuZeroCancel GetSmuZeroCancel() { return zeroCancel; }
        public string QuerySpaModelName() { return StandIn.ModelName; }
        public SpaModel QuerySpaModel() { return StandIn.Model; }
    }

    public class Configuration : SpaConfiguration
    {
    }

    public class SmuZeroCancel
    {
        public void Clear()
        {
        }
    }

    public static class ConfigurationManager
    {
        public static SpaConfiguration Configuration { get; } = new Configuration();

        public static void TerminateSubordinates() { }
        public static void ResetSubordinates() { }
        public static void SyncSubordinates() { }
        public static void RestoreSubordinates() { }
    }

    public static class ConfigurationDirectory
    {
        private static readonly string root = Path.Combine(Path.GetTempPath(), "Agilent.B1500.Configuration");

        public static string GetUserConfigDirectoryBase() { return Path.Combine(root, "User"); }
        public static string GetCommonConfigDirectoryBase() { return Path.Combine(root, "Common"); }
    }
}

namespace Agilent.B1500.Instrumentation.Configuration.ServiceInterface
{
    public enum SpaModel
    {
        None, A1500, A1505, A1500A, A1510A, A1511A, A1520A, A1530A, A1535A, A1525A, A1540A, A1545A,
        A1501, A1501A, A1502A, N1265A, N1266A, B1506A, Agb1500, Agb1500_FourChannel, Agb1500_GnduByPass,
        Ag415xC, AgE5270B, AgB2900A
    }
}

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    public class BusConfiguration
    {
        public GpibBusConfiguration Gpib { get; } = new GpibBusConfiguration();
    }

    public class GpibBusConfiguration
    {
        public GpibInterfaceSetting GpibInterface { get; } = new GpibInterfaceSetting();
        public int AgilentB1500Address { get; set; } = -1;
    }

    public class GpibInterfaceSetting
    {
        public string SymbolicName { get; set; } = "GPIB0";
    }
}
