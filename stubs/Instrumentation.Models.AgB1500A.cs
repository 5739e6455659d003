// Stand-in for the B1500A-family analyzer instrument's model library: its setup context, resources, exceptions, device capacitance selector and gate charge measurement.
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives
{
    // The mainframe model follows StandIn.Model: "B1500A", "B1505A" or "B1506A".
    public static class Setup
    {
        public static SetupContext GlobalContext { get; } = new SetupContext(() => StandIn.ModelName, i => SmuDescriptor.Parse("SMU" + i));
    }

    public class DefaultParameterTranslatorSet : IdentityParameterTranslatorSet
    {
        public DefaultParameterTranslatorSet() : base(SmuDescriptor.Parse)
        {
        }
    }

    public interface IAlwgPatternList
    {
    }

    public class AlwgPatternList : IAlwgPatternList
    {
    }

    public static class GateChargeLoadAdjustment
    {
        public static IQualifiedDouble IdOnErrorRatio { get; set; } = new QualifiedDouble();
        public static IQualifiedDouble ApertureRatio { get; set; } = new QualifiedDouble();
        public static IQualifiedDouble GatingResolution { get; set; } = new QualifiedDouble();
        public static IQualifiedDouble GatingDivision { get; set; } = new QualifiedDouble();
        public static IQualifiedDouble MaxRecursion { get; set; } = new QualifiedDouble();
    }

    // The selector's correction settings: bias delay and the units assigned to its ports ("" = none).
    public class CmaConfigurator : ICmaConfigurator
    {
        public double BiasDelay { get; set; }
        public IDescriptor MfCmu { get; set; } = new Descriptor();
        public IDescriptor Smu { get; set; } = new Descriptor();
        public IDescriptor HvSmu { get; set; } = new Descriptor();
        public int Corrections { get; private set; }

        // Returns the response code, 0 for success.
        public int ApplyCorrection()
        {
            Corrections++;
            return 0;
        }
    }

    public class DeviceCapacitanceSelectorConfigurator
    {
        public CmaConfigurator Cma { get; } = new CmaConfigurator();
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface
{
    public class SmuQualifier : ResourceQualifier { }
    public class HpSmuQualifier : SmuQualifier { }
    public class HrSmuQualifier : SmuQualifier { }
    public class MpSmuQualifier : SmuQualifier { }
    public class AsHrSmuQualifier : HrSmuQualifier { }
    public class HcSmuQualifier : SmuQualifier { }
    public class DualHcSmuQualifier : SmuQualifier { }
    public class PfSmuQualifier : SmuQualifier { }
    public class HvSmuQualifier : SmuQualifier { }
    public class NullSmuQualifier : ResourceQualifier { }
    public class Uhcu500AQualifier : ResourceQualifier { }
    public class UhcuQualifier : ResourceQualifier { }
    public class HvcuQualifier : ResourceQualifier { }
    public class UhvuQualifier : ResourceQualifier { }
    public class Uhvu20kVQualifier : ResourceQualifier { }
    public class GnduQualifier : ResourceQualifier { }
    public class SpguQualifier : ResourceQualifier { }
    public class HvSpguQualifier : ResourceQualifier { }
    public class WgfmuQualifier : ResourceQualifier { }
    public class RsWgfmuQualifier : ResourceQualifier { }
    public class MfCmuQualifier : ResourceQualifier { }
    public class ScuuMfCmuQualifier : ResourceQualifier { }

    // "SMU<n>" or "SMU<n>:<kind>", kind one of HP, HR, MP, ASHR, HC, DUALHC, PF, HV.
    public class SmuDescriptor : ResourceDescriptor
    {
        public SmuDescriptor(ResourceQualifier qualifier, int number, string kind)
            : base(qualifier, kind == "" ? "SMU" + number : "SMU" + number + ":" + kind)
        {
            Number = number;
        }

        public int Number { get; private set; }

        public static ResourceDescriptor Parse(string name)
        {
            string kind;
            int number = ParseSmuName(name, out kind);
            ResourceQualifier q;
            switch (kind)
            {
                case "": q = new SmuQualifier(); break;
                case "HP": q = new HpSmuQualifier(); break;
                case "HR": q = new HrSmuQualifier(); break;
                case "MP": q = new MpSmuQualifier(); break;
                case "ASHR": q = new AsHrSmuQualifier(); break;
                case "HC": q = new HcSmuQualifier(); break;
                case "DUALHC": q = new DualHcSmuQualifier(); break;
                case "PF": q = new PfSmuQualifier(); break;
                case "HV": q = new HvSmuQualifier(); break;
                default: throw new ArgumentException("Not an SMU name: " + name);
            }
            return new SmuDescriptor(q, number, kind);
        }
    }

    public class ChainedExternalResourceCommunicationException : ExternalResourceCommunicationException
    {
        public ChainedExternalResourceCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class AgN1258ACommunicationException : ExternalResourceCommunicationException
    {
        public AgN1258ACommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class PowerFixtureCommunicationException : ExternalResourceCommunicationException
    {
        public PowerFixtureCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class HvceCommunicationException : ExternalResourceCommunicationException
    {
        public HvceCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class UhveCommunicationException : ExternalResourceCommunicationException
    {
        public UhveCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class DeviceCapacitanceSelectorCommunicationException : ExternalResourceCommunicationException
    {
        public DeviceCapacitanceSelectorCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class MainFrameResetException : ExternalResourceCommunicationException
    {
        public MainFrameResetException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class GateChargeOperationException : NlsException
    {
        public GateChargeOperationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class GateChargeAdapterConfigurationException : NlsException
    {
        public GateChargeAdapterConfigurationException() : base("The gate charge adapter is not applied.") { }
    }

    public class DeviceCapacitanceSelectorUnitNotAssignedException : NlsException
    {
        public DeviceCapacitanceSelectorUnitNotAssignedException() : base("No unit is assigned to the selector port.") { }
    }

    public interface ICmaConfigurator
    {
        int ApplyCorrection();
        double BiasDelay { get; }
        IDescriptor MfCmu { get; }
        IDescriptor Smu { get; }
        IDescriptor HvSmu { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions.ServiceInterface
{
    public interface IDeviceCapacitanceSelectorControl
    {
        DeviceCapacitanceSelectorConfigurator Configurator { get; }
    }
}

namespace Agilent.B1500.Instrumentation.Models.AgB1500A.Functions
{
    public class DeviceCapacitanceSelectorControl : Functions.ServiceInterface.IDeviceCapacitanceSelectorControl
    {
        public DeviceCapacitanceSelectorConfigurator Configurator { get; } = new DeviceCapacitanceSelectorConfigurator();
    }

    // Control is null when no gate charge adapter is present.
    public static class GateChargeAdapterPresetManager
    {
        public static GateChargeAdapterControl Control { get; set; } = new GateChargeAdapterControl();
    }

    public class GateChargeAdapterControl
    {
        public GateChargeMeasurement Measurement { get; } = new GateChargeMeasurement();
        public GateChargeAdapterConfigurator Configurator { get; } = new GateChargeAdapterConfigurator();
    }

    public class GateChargeAdapterConfigurator
    {
        public bool Applied { get; set; } = true;
    }

    public class GateChargeAdapter
    {
        public string ModelName { get; set; } = "Gate Charge Adapter";
        public bool AutoRoutingEnabled { get; set; }

        public string ToModelName() { return ModelName; }
        public bool AutoRouting() { return AutoRoutingEnabled; }
    }

    public interface IGateChargeMeasurement
    {
        GateChargeAdapter Adapter { get; }
        Func<bool> Aborting { get; set; }
        Func<string> Targeting { get; set; }
        GateChargeMeasurement.DutValues Dut { get; }
        GateChargeMeasurement.SwitchingValues Switching { get; }
        GateChargeMeasurement.Section HighCurrent { get; }
        GateChargeMeasurement.Section HighVoltage { get; }
        GateChargeMeasurement.DerivedSection Derived { get; }
    }

    // Every value is a plain settable value; an operation raises Failure when one is held, else succeeds unless aborting.
    public class GateChargeMeasurement : IGateChargeMeasurement
    {
        public GateChargeMeasurement()
        {
            HighCurrent = new Section(this);
            HighVoltage = new Section(this);
            Derived = new DerivedSection(this);
        }

        public GateChargeAdapter Adapter { get; } = new GateChargeAdapter();
        public Func<bool> Aborting { get; set; }
        public Func<string> Targeting { get; set; }
        public GateChargeOperationException Failure { get; set; }
        public DutValues Dut { get; } = new DutValues();
        public SwitchingValues Switching { get; } = new SwitchingValues();
        public Section HighCurrent { get; private set; }
        public Section HighVoltage { get; private set; }
        public DerivedSection Derived { get; private set; }

        private bool Operate()
        {
            if (Failure != null) throw Failure;
            return Aborting == null || !Aborting();
        }

        private static IQualifiedDouble Q() { return new QualifiedDouble(); }
        private static IQualifiedDouble[] A() { return new IQualifiedDouble[0]; }

        public class DutValues
        {
            public IQualifiedDouble VgsTh { get; set; } = Q();
            public IQualifiedDouble Rg { get; set; } = Q();
        }

        public class SwitchingValues
        {
            public IQualifiedDouble VdsOff { get; set; } = Q();
            public IQualifiedDouble IdOn { get; set; } = Q();
            public IQualifiedDouble VgsOff { get; set; } = Q();
            public IQualifiedDouble VgsOn { get; set; } = Q();
        }

        public class DriveValues
        {
            public IQualifiedDouble Ig { get; set; } = Q();
            public IQualifiedDouble RgExt { get; set; } = Q();
            public IQualifiedDouble VgsStartOffset { get; set; } = Q();
            public IQualifiedDouble VgsStopOffset { get; set; } = Q();
            public IQualifiedDouble VdsDelay { get; set; } = Q();
            public IQualifiedDouble VgsDelay { get; set; } = Q();
            public IQualifiedDouble OnPeriod { get; set; } = Q();
            public IQualifiedDouble LoadVgsOff { get; set; } = Q();
            public IQualifiedDouble LoadVgsOn { get; set; } = Q();
            public IQualifiedDouble LoadIg { get; set; } = Q();
            public IQualifiedDouble LoadVgs { get; set; } = Q();
            public IQualifiedDouble BiasVds { get; set; } = Q();
        }

        public class ExtractionValues
        {
            public IQualifiedDouble VgsPl { get; set; } = Q();
            public IQualifiedDouble Qgs { get; set; } = Q();
            public IQualifiedDouble Qgd { get; set; } = Q();
            public IQualifiedDouble QgTh { get; set; } = Q();
            public IQualifiedDouble QgOn { get; set; } = Q();
            public IQualifiedDouble S1 { get; set; } = Q();
            public IQualifiedDouble S2 { get; set; } = Q();
            public IQualifiedDouble C1 { get; set; } = Q();
            public IQualifiedDouble C2 { get; set; } = Q();
        }

        public class CorrectionValues
        {
            public IQualifiedDouble OpenC { get; set; } = Q();
            public IQualifiedDouble ShortR { get; set; } = Q();
        }

        public class TimeDomainValues
        {
            public IQualifiedDouble[] Time { get; set; } = A();
            public IQualifiedDouble[] Vgs { get; set; } = A();
            public IQualifiedDouble[] Ig { get; set; } = A();
            public IQualifiedDouble[] Vds { get; set; } = A();
            public IQualifiedDouble[] Id { get; set; } = A();
            public IQualifiedDouble[] LoadVgs { get; set; } = A();
            public IQualifiedDouble[] LoadIg { get; set; } = A();
        }

        public class ChargeDomainValues
        {
            public IQualifiedDouble[] Qg { get; set; } = A();
            public IQualifiedDouble[] Vgs { get; set; } = A();
            public IQualifiedDouble[] Vds { get; set; } = A();
            public IQualifiedDouble[] Id { get; set; } = A();
            public IQualifiedDouble[] Jesd24_2Vgs { get; set; } = A();
        }

        public class DerivedChargeDomainValues
        {
            public IQualifiedDouble[] Qg { get; set; } = A();
            public IQualifiedDouble[] Jesd24_2Vgs { get; set; } = A();
            public IQualifiedDouble[] HighCurrentVgs { get; set; } = A();
            public IQualifiedDouble[] HighCurrentVds { get; set; } = A();
            public IQualifiedDouble[] HighCurrentId { get; set; } = A();
            public IQualifiedDouble[] HighVoltageVgs { get; set; } = A();
            public IQualifiedDouble[] HighVoltageVds { get; set; } = A();
            public IQualifiedDouble[] HighVoltageId { get; set; } = A();
        }

        // The high-current or the high-voltage measurement.
        public class Section
        {
            private readonly GateChargeMeasurement owner;

            public Section(GateChargeMeasurement owner)
            {
                this.owner = owner;
            }

            public bool CurrentLoading { get; set; }
            public DriveValues Drive { get; } = new DriveValues();
            public TimeDomainValues TimeDomain { get; } = new TimeDomainValues();
            public ChargeDomainValues ChargeDomain { get; } = new ChargeDomainValues();
            public ExtractionValues Jesd24_2Extraction { get; } = new ExtractionValues();
            public CorrectionValues Correction { get; } = new CorrectionValues();

            public bool MeasureSwitching() { return owner.Operate(); }
            public bool ExtractJesd24_2() { return owner.Operate(); }
            public bool RetrieveJesd24_2() { return owner.Operate(); }
        }

        public class DerivedSection
        {
            private readonly GateChargeMeasurement owner;

            public DerivedSection(GateChargeMeasurement owner)
            {
                this.owner = owner;
            }

            public IQualifiedDouble VdsOff { get; set; } = Q();
            public IQualifiedDouble IdOn { get; set; } = Q();
            public ExtractionValues Jesd24_2Extraction { get; } = new ExtractionValues();
            public DerivedChargeDomainValues ChargeDomain { get; } = new DerivedChargeDomainValues();

            public bool ExtractJesd24_2() { return owner.Operate(); }
        }
    }
}
