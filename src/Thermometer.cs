/*
 * Caches per-channel enabled flags and temperatures read from an IThermometerControl. A background
 * thread keeps the temperatures fresh by querying the control every interval and signaling
 * TemperatureChanged after each attempt. Start reads the flags and interval and launches the
 * thread if any channel is enabled. Abort stops the thread, and the control's ActiveChanged event
 * triggers Restart. Suspend and Resume gate polling through a shared lock, and the scripting types
 * expose one script function that returns a channel's temperature.
 */
using System;
using System.Threading;

namespace Agilent.B1500.Test.Bench
{
    using Bench.ServiceInterface;
    using DataModels;
    using InterOpModels;
    using Instrumentation.Bus.ServiceInterface;
    using Instrumentation.Models.Spa.Functions;

    public class Thermometer : AutoMarshalByRefObject, IThermometer
    {
        private IThermometerControl control;
        private int channels;
        private bool[] enabled;
        private double[] temperature;
        private TimeSpan interval;
        /// <summary>
        /// This field is static, so one polling thread is shared by all Thermometer instances.
        /// Abort on any instance stops it, and Start on any instance reuses a live one.
        /// </summary>
        private static Thread polling;
        private AutoResetEvent temperatureChanged;
        /// <summary>
        /// Abort sets this so the polling loop exits after its current sleep, and Start clears it.
        /// </summary>
        bool dispose;
        bool suspending;
        /// <summary>
        /// Guards suspending and is held by the polling loop across each query. Suspend and Resume
        /// therefore wait for any query in progress to finish.
        /// </summary>
        object suspendingLock;
        object thisLock;
        /// <summary>
        /// Serializes calls into the control's GetTemperature between the poller and Resume or
        /// direct callers.
        /// </summary>
        object queryLock;

        public Thermometer()
            : this(new Instrumentation.Models.Spa.Functions.NullThermometerControl())
        {
        }

        public Thermometer(IThermometerControl control)
        {
            this.control = control;
            this.channels = control.Channels;
            this.enabled = new bool[this.channels];
            this.temperature = new double[this.channels];
            this.dispose = false;
            this.suspending = false;
            this.suspendingLock = new object();
            this.queryLock = new object();
            this.thisLock = new object();
            this.temperatureChanged = new AutoResetEvent(false);
            this.control.ActiveChanged += new EventHandler(this.HandleRestartOn);
            // Polling starts here only if the control asks for it. Otherwise a later Start or
            // ActiveChanged event starts it.
            if (this.control.DoINeedStart == true)
            {
                this.Start();
            }
        }

        /// <summary>
        /// Only detaches the ActiveChanged handler; it does not stop the polling thread, which is
        /// Abort's job.
        /// </summary>
        public void Dispose()
        {
            this.control.ActiveChanged -= new EventHandler(this.HandleRestartOn);
        }

        public AutoResetEvent TemperatureChanged
        {
            get { return this.temperatureChanged; }
        }

        public TimeSpan Interval
        {
            get { return this.interval; }
        }

        public bool Enabled()
        {
            foreach (var x in this.enabled)
            {
                if (x == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Channels are 1-based. With 2 channels, ch 1 and 2 map to indexes 0 and 1, and 0 or 3
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public bool Enabled(int ch)
        {
            if (0 < ch && ch <= this.channels)
            {
                return this.enabled[ch - 1];
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uses the same 1-based range as Enabled(int), but out-of-range and disabled channels both
        /// give NaN instead of throwing.
        /// </summary>
        public double GetTemperature(int ch)
        {
            if (0 < ch && ch <= this.channels)
            {
                if (this.enabled[ch - 1] == false)
                {
                    return double.NaN;
                }
                else
                {
                    return this.temperature[ch - 1];
                }
            }
            else
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Builds one string per channel plus a last one holding channel 1 minus channel 2, then
        /// fills the control's format string with them. Disabled channels are still formatted from
        /// the cached array. A format error, or no enabled channel, gives an empty string.
        /// </summary>
        public string TextizeTemperature()
        {
            string text;
            if (this.Enabled() == true)
            {
                string format = this.control.Format;
                var values = new string[this.channels + 1];
                QualifiedDouble t = new QualifiedDouble();
                t.Resolution = 0.1; // Ex. 25.123 -> 25.1[C]
                int i;
                for (i = 0; i < this.channels; i++)
                {
                    t.Value = this.temperature[i];
                    values[i] = t.ToString();
                }
                // After the loop i equals channels, so the difference lands in the extra last
                // slot. With readings 25.123 and 24.98 it holds 0.143 before resolution is
                // applied.
                t.Value = this.temperature[0] - this.temperature[1];
                values[i] = t.ToString();
                try
                {
                    text = string.Format(format, values);
                }
                catch
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }

            return text;
        }

        /// <summary>
        /// Enabled flags and the interval are refreshed on every Start, so a restart picks up
        /// control changes. TemperatureChanged is set even when no channel is enabled, which wakes
        /// any waiter.
        /// </summary>
        public void Start()
        {
            this.QueryEnabled();
            this.interval = this.control.Interval;
            if (this.Enabled() == true)
            {
                this.dispose = false;
                // A thread that ended on an error is replaced.
                if (polling == null || !polling.IsAlive)
                {
                    polling = new Thread(this.Polling);
                    polling.Start();
                }
            }
            this.temperatureChanged.Set();
        }

        /// <summary>
        /// Channels are disabled first so readers get NaN while the thread stops. Interrupt wakes
        /// the thread from its sleep, where the loop breaks, and Join waits for it to end;
        /// exceptions from either call are ignored.
        /// </summary>
        public void Abort()
        {
            DisableAll();
            this.dispose = true;
            if (polling != null)
            {
                try
                {
                    polling.Interrupt();
                    polling.Join();
                }
                catch
                {
                }

                polling = null;
            }
        }

        private void HandleRestartOn(object sender, EventArgs e)
        {
            this.Restart();
        }

        public void Restart()
        {
            // thisLock keeps overlapping restarts, such as from repeated ActiveChanged events,
            // from interleaving their abort and start steps.
            lock (this.thisLock)
            {
                this.Abort();
                this.Start();
            }
        }
        
        public void Suspend()
        {
            lock (this.suspendingLock)
            {
                this.suspending = true;
            }
        }
        
        public void Resume()
        {
            lock (this.suspendingLock)
            {
                // One reading is taken under the lock before polling resumes, so a fresh value is
                // already cached when Resume returns.
                this.QueryTemperature();
                this.suspending = false;
            }
        }
        
        /// <summary>
        /// The control fills the cached temperature array in place. A timeout still signals
        /// TemperatureChanged and returns false, while any other exception propagates to the
        /// caller.
        /// </summary>
        public bool QueryTemperature()
        {
            lock (this.queryLock)
            {
                try
                {
                    this.control.GetTemperature(this.temperature, this.interval);
                    this.temperatureChanged.Set();
                }
                catch (TimeoutException)
                {
                    this.temperatureChanged.Set();
                    return false;
                }

                return true;
            }
        }

        private void Polling()
        {
            do
            {
                // Stays true while suspended, so a suspended loop just sleeps one interval and
                // checks again.
                bool loop = true;
                lock (this.suspendingLock)
                {
                    if (this.suspending == false)
                    {
                        try
                        {
                            // Any exception other than a timeout ends the thread; polling resumes
                            // on the next Start or Restart.
                            loop = this.QueryTemperature();
                        }
                        catch
                        {
                            break;
                        }
                    }
                }

                try
                {
                    // After a timeout, the zero sleep yields and the loop retries at once instead
                    // of waiting a full interval.
                    if (loop == true)
                    {
                        Thread.Sleep(this.interval);
                    }
                    else
                    {
                        Thread.Sleep(TimeSpan.Zero);
                    }
                }
                catch (ThreadInterruptedException)
                {
                    break;
                }
            }
            while (this.dispose == false);
        }


        private void QueryEnabled()
        {
            for (int i = 1; i <= this.channels; i++)
            {
                this.enabled[i - 1] = this.control.Enabled(i);
            }
        }

        void DisableAll()
        {
            for (int i = 1; i <= this.channels; i++)
            {
                this.enabled[i - 1] = false;
            }
        }

    }   // Class Thermometer


    /// <summary>
    /// Base class for script functions backed by a thermometer. The constructor rejects a null
    /// thermometer, and the helpers throw FunctionSignatureMismatchException on a wrong argument
    /// shape.
    /// </summary>
    public abstract class ThermometerFunctionImplementation : Scripting.ServiceInterface.IFunctionImplementation
    {
        protected IThermometer thermometer;

        public abstract void TestEvaluation(Type[] types);

        public abstract Scripting.ScriptDataType DoTypedEvaluation(Scripting.ScriptDataType[] args);

        public abstract Type GetTypedEvaluationType(Type[] types);

        public abstract Type[] GetPossibleTypedEvaluationTypes();

        protected ThermometerFunctionImplementation(IThermometer thermometer)
        {
            Throw.ForNull(thermometer);
            this.thermometer = thermometer;
        }

        /// <summary>
        /// Passes only for a non-null array holding exactly one type equal to the expected type.
        /// </summary>
        protected static void AssertSingleArgument(Type[] types, Type type)
        {
            if ((types == null) || (types.Length != 1) || (types[0] != type))
            {
                throw new Scripting.ServiceInterface.FunctionSignatureMismatchException();
            }
        }


        /// <summary>
        /// Requires exactly one argument of NumericType and returns it cast to that type.
        /// </summary>
        protected static Scripting.NumericType AssertSingleNumericArgument(Scripting.ScriptDataType[] args)
        {
            if ((args == null) || (args.Length != 1))
            {
                throw new Scripting.ServiceInterface.FunctionSignatureMismatchException();
            }

            Scripting.NumericType arg0 = args[0] as Scripting.NumericType;
            if (arg0 == null)
            {
                throw new Scripting.ServiceInterface.FunctionSignatureMismatchException();
            }

            return arg0;
        }
    }   // ThermometerFunctionImplementation


    public class SetThermometerFunctionImplementation : ThermometerFunctionImplementation
    {
        public SetThermometerFunctionImplementation(IThermometer thermometer)
            : base(thermometer)
        {
        }

        public override void TestEvaluation(Type[] types)
        {
            AssertSingleArgument(types, typeof(Scripting.NumericType));
        }

        /// <summary>
        /// The numeric argument is truncated to an int channel number, so 2.7 reads channel 2. A
        /// disabled or out-of-range channel yields NaN.
        /// </summary>
        public override Scripting.ScriptDataType DoTypedEvaluation(Scripting.ScriptDataType[] args)
        {
            Scripting.NumericType arg = AssertSingleNumericArgument(args);
            QualifiedDoubleBase value = (QualifiedDoubleBase)(object)arg.Obj;
            return this.GetReturnValue((int)value.Value);
        }


        Scripting.ScriptDataType GetReturnValue(int ch)
        {
            double temp = this.thermometer.GetTemperature(ch);
            return new Scripting.NumericType(temp);
        }


        public override Type GetTypedEvaluationType(Type[] types)
        {
            // Passes for any non-null one-element type array, whatever its type. The result type
            // is always NumericType.
            AssertEmptyArgument(types);
            return typeof(Scripting.NumericType);
        }

        void AssertEmptyArgument(Type[] types)
        {
            if ((types != null) && (types.Length == 1))
            {
                return;
            }
            throw new Scripting.ServiceInterface.FunctionSignatureMismatchException();
        }

        public override Type[] GetPossibleTypedEvaluationTypes()
        {
            return new Type[] {typeof(Scripting.NumericType)};
        }
    }   // SetThermometerFunctionImplementation


    public class ThermometerFunctionProvider
    {
        public class Label
        {
            public const string SetReadThermometer          = "readThermometerOfN1265A";
        }

        /// <summary>
        /// Returns one function, registered under Label.SetReadThermometer, that reads a channel
        /// temperature from the given thermometer.
        /// </summary>
        public static Scripting.Function[] CreateThermometerFunctionSet(IThermometer thermometer)
        {
            var set = new Scripting.Function[] {
                new Scripting.Function(
                    Label.SetReadThermometer,
                    new SetThermometerFunctionImplementation(thermometer)
                )
            };

            return set;
        }
    }   // ThermometerFunctionProvider
}
