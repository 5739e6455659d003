/*
 * Stands in for an absent thermometer: both Enabled overloads and QueryTemperature return false,
 * every channel reads NaN, the text form is empty and the interval is zero. Restart, Suspend,
 * Resume and Abort do nothing, and TemperatureChanged is never set. Given to
 * ThermometerIterationWaiter, the false Enabled makes its Waiting return Trig at once.
 */
using System;
using System.Threading;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Test.Bench.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{

public class NullThermometer : AutoMarshalByRefObject, IThermometer
{
    public NullThermometer()
    {
        temperatureChanged = new AutoResetEvent(false);
    }

    public AutoResetEvent TemperatureChanged
    {
        get { return temperatureChanged; }
    }

    public TimeSpan Interval
    {
        get { return TimeSpan.Zero; }
    }

    public bool Enabled()
    {
        return false;
    }

    public bool Enabled(int ch)
    {
        return false;
    }

    public double GetTemperature(int ch)
    {
        return double.NaN;
    }

    public string TextizeTemperature()
    {
        return string.Empty;
    }

    public void Restart()
    {
    }

    public void Suspend()
    {
    }

    public void Resume()
    {
    }

    public void Abort()
    {
    }

    public bool QueryTemperature()
    {
        return false;
    }

    private AutoResetEvent temperatureChanged;
}

}
