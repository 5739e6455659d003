// Stand-in for the parameter analyzer instrument's common model library: setup contexts, the cuio, port, standby, external resource, calibration and thermometer controls, range sets.
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.SmuRanging;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    public interface ICalibration
    {
        CalibrationAutomation Automation { get; }
        bool Calibrating { get; }
        WaitHandle StateChanged { get; }
    }

    public class CalibrationAutomation
    {
        public bool Suspended { get; private set; }

        public bool Suspend()
        {
            Suspended = true;
            return true;
        }
    }

    // Never calibrating.
    public class Calibration : ICalibration
    {
        public CalibrationAutomation Automation { get; } = new CalibrationAutomation();
        public bool Calibrating { get { return false; } }
        public WaitHandle StateChanged { get; } = new ManualResetEvent(false);
    }

    public interface IThermometerControl
    {
        int Channels { get; }
        event EventHandler ActiveChanged;
        bool DoINeedStart { get; }
        string Format { get; }
        TimeSpan Interval { get; }
        bool Enabled(int ch);
        void GetTemperature(double[] temps, TimeSpan timeout);
    }

    // Two channels reading StandIn.Temperatures; TimesOut makes every reading time out.
    public class ThermometerControl : IThermometerControl
    {
        public event EventHandler ActiveChanged { add { } remove { } }
        public int Channels { get { return 2; } }
        public bool DoINeedStart { get { return true; } }
        public string Format { get; set; } = " CH1 {0}[C], CH2 {1}[C], CH1-CH2 {2}[C]";
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);
        public bool TimesOut { get; set; }

        public bool Enabled(int ch)
        {
            return 0 < ch && ch <= Channels;
        }

        public void GetTemperature(double[] temps, TimeSpan timeout)
        {
            if (TimesOut)
            {
                Thread.Sleep(timeout);
                throw new TimeoutException();
            }
            double[] t = StandIn.Temperatures ?? new double[0];
            Array.Copy(t, temps, Math.Min(t.Length, temps.Length));
        }
    }

    public class NullThermometerControl : IThermometerControl
    {
        public event EventHandler ActiveChanged { add { } remove { } }
        public int Channels { get { return 2; } }
        public bool DoINeedStart { get { return false; } }
        public string Format { get { return ""; } }
        public TimeSpan Interval { get { return TimeSpan.Zero; } }
        public bool Enabled(int ch) { return false; }
        public void GetTemperature(double[] temps, TimeSpan timeout) { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    public interface IPortControl
    {
        void Idle();
        void Idle(bool wait);
        void ThrowOnErrorNoClear();
    }

    public interface IStandbyChannelControl
    {
        event EventHandler StandbyStateChanged;
        event EventHandler CommandIssuing;
        event EventHandler CommandIssued;
        bool InOperation { get; }
        void StandbyOff();
        bool MandatoryStandbyOffRequired(GenericSetupException e);
    }

    public interface IExternalResourceControlCollection
    {
        event EventHandler ActiveChanged;
        event EventHandler CommandIssuing;
        event EventHandler CommandIssued;
        bool Active { get; }
        bool Operable { set; }
        void AbortCommunication();
        void AbortCommunication(ExternalResourceCommunicationException e);
    }

    // Idling needs the analyzer online; the error queried is the one the cuio holds.
    public class PortControl : IPortControl
    {
        public int IdleCount { get; private set; }

        public void Idle()
        {
            Idle(true);
        }

        public void Idle(bool wait)
        {
            GlobalContext.Context.Cuio.AssertOnline();
            IdleCount++;
        }

        public void ThrowOnErrorNoClear()
        {
            Exception e = GlobalContext.Context.Cuio.Error;
            if (e != null) throw e;
        }
    }

    public class StandbyChannelControl : IStandbyChannelControl
    {
        private bool inOperation;

        public event EventHandler StandbyStateChanged;
        public event EventHandler CommandIssuing;
        public event EventHandler CommandIssued;

        public bool InOperation
        {
            get { return inOperation; }
            set
            {
                if (inOperation == value) return;
                inOperation = value;
                Raise(StandbyStateChanged);
            }
        }

        public void StandbyOff()
        {
            Raise(CommandIssuing);
            InOperation = false;
            Raise(CommandIssued);
        }

        // Standby must be switched off on an error while a channel is in standby.
        public bool MandatoryStandbyOffRequired(GenericSetupException e)
        {
            return InOperation;
        }

        private void Raise(EventHandler h)
        {
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    public class ExternalResourceControlCollection : IExternalResourceControlCollection
    {
        private bool active;

        public event EventHandler ActiveChanged;
        public event EventHandler CommandIssuing;
        public event EventHandler CommandIssued;

        public bool Operable { get; set; } = true;

        // One entry per abort, the cause or null for a plain abort.
        public List<ExternalResourceCommunicationException> Aborted { get; } = new List<ExternalResourceCommunicationException>();

        public bool Active
        {
            get { return active; }
            set
            {
                if (active == value) return;
                active = value;
                Raise(ActiveChanged);
            }
        }

        public void AbortCommunication()
        {
            AbortCommunication(null);
        }

        public void AbortCommunication(ExternalResourceCommunicationException e)
        {
            Raise(CommandIssuing);
            lock (Aborted) Aborted.Add(e);
            Raise(CommandIssued);
        }

        private void Raise(EventHandler h)
        {
            if (h != null) h(this, EventArgs.Empty);
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives
{
    // The context of the analyzer family that StandIn.Model names.
    public static class GlobalContext
    {
        public static ISetupContext Context
        {
            get
            {
                switch (StandIn.Model)
                {
                    case SpaModel.Ag415xC: return Ag415xC.Primitives.Setup.GlobalContext;
                    case SpaModel.AgE5270B: return AgE5270B.Primitives.Setup.GlobalContext;
                    case SpaModel.AgB2900A: return AgB2900A.Primitives.Setup.GlobalContext;
                    default: return AgB1500A.Primitives.Setup.GlobalContext;
                }
            }
        }
    }

    public interface ISetupContext
    {
        Cuio Cuio { get; }
        Matrix Matrix { get; }
        ResourceDescriptorSet GetResourceDescriptors();
    }

    public class SetupContext : ISetupContext
    {
        public SetupContext(Func<string> model, Func<int, ResourceDescriptor> smu)
        {
            Configuration = new SetupConfiguration { MainFrame = new MainFrame(model) };
            for (int i = 1; i <= 4; i++) Resources.Add(smu(i));
        }

        public Cuio Cuio { get; } = new Cuio();
        public Matrix Matrix { get; } = new Matrix();
        public SetupConfiguration Configuration { get; private set; }
        public ResourceDescriptorSet Resources { get; } = new ResourceDescriptorSet();

        public ResourceDescriptorSet GetResourceDescriptors()
        {
            return new ResourceDescriptorSet(new List<ResourceDescriptor>(Resources));
        }
    }

    public class SetupConfiguration
    {
        public MainFrame MainFrame { get; set; }
    }

    public class MainFrame
    {
        private readonly Func<string> model;

        public MainFrame(Func<string> model)
        {
            this.model = model;
        }

        public string Model { get { return model(); } }
    }

    // RaiseError holds the error and raises ErrorUnhandled, as the instrument does; Error is what the port control reads.
    public class Cuio
    {
        public event EventHandler ErrorUnhandled;

        public Exception Error { get; set; }

        public void AssertOnline()
        {
            if (!StandIn.Online) throw new OfflineOperationException();
        }

        public void RaiseError(Exception error)
        {
            Error = error;
            var h = ErrorUnhandled;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    public class Matrix
    {
        public MatrixConfiguration Configuration { get; } = new MatrixConfiguration();
    }

    public class MatrixConfiguration
    {
        public MatrixInputPorts InputPorts { get; } = new MatrixInputPorts();
    }

    public class MatrixInputPorts
    {
        public ResourceDescriptorSet Ports { get; } = new ResourceDescriptorSet();

        public ResourceDescriptorSet GetResourceDescriptors()
        {
            return new ResourceDescriptorSet(new List<ResourceDescriptor>(Ports));
        }
    }

    public interface IParameterTranslatorSet
    {
        IUnitTranslator Unit { get; }
        ISmuMonitorSetupTranslator SmuMonitorSetup { get; }
    }

    public interface IUnitTranslator
    {
        ResourceDescriptor Translate(string unit);
    }

    public interface ISmuMonitorSetupTranslator
    {
        IDescriptor TranslateImRange(string value);
        IDescriptor TranslateVmRange(string value);
    }

    // Translates nothing: units parse as the family's own, ranges stay as they are.
    public class IdentityParameterTranslatorSet : IParameterTranslatorSet, IUnitTranslator, ISmuMonitorSetupTranslator
    {
        private readonly Func<string, ResourceDescriptor> parse;

        public IdentityParameterTranslatorSet(Func<string, ResourceDescriptor> parse)
        {
            this.parse = parse;
        }

        public IUnitTranslator Unit { get { return this; } }
        public ISmuMonitorSetupTranslator SmuMonitorSetup { get { return this; } }
        public ResourceDescriptor Translate(string unit) { return parse(unit); }
        public IDescriptor TranslateImRange(string value) { return IBoundary.FindInSet(value); }
        public IDescriptor TranslateVmRange(string value) { return VBoundary.FindInSet(value); }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    public class SetupException : NlsException
    {
        public SetupException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class GenericSetupException : SetupException
    {
        public GenericSetupException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class InterlockOpenException : SetupException
    {
        public InterlockOpenException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class EmergencyResetException : SetupException
    {
        public EmergencyResetException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class ExternalResourceCommunicationException : SetupException
    {
        public ExternalResourceCommunicationException(string message = null, Exception inner = null) : base(message, inner) { }
    }

    public class OfflineOperationException : NlsException
    {
        public OfflineOperationException() : base("The analyzer is offline.") { }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.SmuRanging
{
    // Range sets; FindInSet gives the set's own descriptor for a range name, or null.
    public static class IBoundary
    {
        private static readonly IDescriptor[] set = Ranges.Make("1pA", "10pA", "100pA", "1nA", "10nA", "100nA", "1uA", "10uA", "100uA", "1mA", "10mA", "100mA", "1A");

        public static readonly IDescriptor I1pA = set[0], I10pA = set[1], I100pA = set[2], I1nA = set[3], I10nA = set[4];

        public static IDescriptor FindInSet(string name) { return Ranges.Find(set, name); }
    }

    public static class VBoundary
    {
        private static readonly IDescriptor[] set = Ranges.Make("500mV", "2V", "5V", "20V", "40V", "100V", "200V");

        public static readonly IDescriptor V500mV = set[0], V2V = set[1], V5V = set[2], V20V = set[3];

        public static IDescriptor FindInSet(string name) { return Ranges.Find(set, name); }
    }

    internal static class Ranges
    {
        internal static IDescriptor[] Make(params string[] names)
        {
            return Array.ConvertAll(names, n => (IDescriptor)new Descriptor(n));
        }

        internal static IDescriptor Find(IDescriptor[] set, string name)
        {
            return Array.Find(set, d => d.ToString() == name);
        }
    }
}
