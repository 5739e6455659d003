using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// Temperature readings; channels are numbered from 1.
    /// </summary>
    public interface IThermometer
    {
        AutoResetEvent TemperatureChanged { get; }
        TimeSpan Interval { get; }

        bool Enabled();
        bool Enabled(int ch);
        double GetTemperature(int ch);
        string TextizeTemperature();
        bool QueryTemperature();
        void Restart();
        void Suspend();
        void Resume();
        void Abort();
    }

    public interface IThermoTriggerList
    {
        List<ThermoTrigger> ThermoTriggers { get; set; }
    }

    /// <summary>
    /// Holds an iteration round until the chosen temperature (T1, T2 or T1-T2) lies within
    /// Center +/- Radius, waits Delay seconds, then acts (TRIG, NOP or END).
    /// </summary>
    public interface IThermoTrigger
    {
        string Temp { get; }
        string Action { get; }
        IQualifiedDouble Center { get; }
        IQualifiedDouble Radius { get; }
        IQualifiedDouble Delay { get; }
    }

    [Serializable]
    public class ThermoTrigger : IThermoTrigger
    {
        public ThermoTrigger()
        {
            Temp = "T1";
            Action = "TRIG";
        }

        public string Temp { get; set; }
        public string Action { get; set; }
        public double Center { get; set; }
        public double Radius { get; set; }
        public double Delay { get; set; }

        IQualifiedDouble IThermoTrigger.Center { get { return new QualifiedDouble { Value = Center }; } }
        IQualifiedDouble IThermoTrigger.Radius { get { return new QualifiedDouble { Value = Radius }; } }
        IQualifiedDouble IThermoTrigger.Delay { get { return new QualifiedDouble { Value = Delay }; } }
    }
}
