/*
 * Holds each iteration until a thermometer reading lies within a trigger's band and then waits out
 * that trigger's delay, after which it reports the trigger's action. Triggers are used in list
 * order, one per completed wait, wrapping back to the first after the last; Reset starts over at
 * the first. Each state change and each second of a delay sets StateChanged, so an observer can
 * read State and Remain. Break and Abort set the same flag, which ends the current wait with Nop
 * and leaves the index unchanged, so the same trigger is tried next time.
 */
using System;
using System.Threading;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Test.Bench
{

public class ThermometerIterationWaiter : AutoMarshalByRefObject,
        IIterationWaiter
{
    public ThermometerIterationWaiter(IThermometer thermometer,
            IThermoTriggerList thermoTriggerList)
    {
        this.thermometer = thermometer;
        this.thermoTriggerList = thermoTriggerList;

        currentIndex = 0;
        stateChanged = new AutoResetEvent(false);
        waiting = IterationWaiter.State.Idle;
        breaking = false;
        remain = TimeSpan.Zero;
    }

    public AutoResetEvent StateChanged
    {
        get { return stateChanged; }
    }

    int IIterationWaiter.WaitIndex
    {
        get { return currentIndex; }
    }

    IterationWaiter.State IIterationWaiter.State
    {
        get { return waiting; }
    }

    TimeSpan IIterationWaiter.Remain
    {
        get { return remain; }
    }

    void IIterationWaiter.Reset()
    {
        currentIndex = 0;
    }

    IterationWaiter.Action IIterationWaiter.Waiting()
    {
        // A disabled thermometer or an empty trigger list lets the iteration run at once, with no
        // state change.
        if (!thermometer.Enabled()
                || thermoTriggerList.ThermoTriggers.Count == 0)
        {
            return IterationWaiter.Action.Trig;
        }
        SetWaitingStatus(IterationWaiter.State.BeforeInterlock);

        try
        {
            IThermoTrigger trigger
                    = thermoTriggerList.ThermoTriggers[currentIndex];
            // The break flag is cleared at the start of each wait, so a Break issued between waits
            // has no effect.
            breaking = false;

            for (; ; )
            {
                thermometer.QueryTemperature();
                double temp = GetTemperature(trigger);
                // Out of band, the loop sleeps one thermometer interval and queries again; a break
                // during the delay falls through to the break check below.
                if (Evaluate(trigger, temp))
                {
                    SetWaitingStatus(IterationWaiter.State.AfterInterlock);
                    if (WaitDelay(trigger))
                    {
                        currentIndex++;
                        // The index advances only after a full delay; with three triggers, index 2
                        // becomes 3 and wraps to 0.
                        currentIndex =
                                currentIndex < thermoTriggerList.ThermoTriggers.Count
                                ? currentIndex : 0;
                        return GetAction(trigger);
                    }
                }
                if (breaking)
                {
                    return IterationWaiter.Action.Nop;
                }
                Thread.Sleep(thermometer.Interval);
            }
        }
        finally
        {
            // State returns to Idle on every exit, including a break and an ArgumentException for
            // an unknown channel or action.
            SetWaitingStatus(IterationWaiter.State.Idle);
        }
    }

    void IIterationWaiter.Break()
    {
        breaking = true;
    }

    void IIterationWaiter.Abort()
    {
        breaking = true;
    }

    private void SetWaitingStatus(IterationWaiter.State waiting)
    {
        this.waiting = waiting;
        stateChanged.Set();
    }

    private double GetTemperature(IThermoTrigger trigger)
    {
        // The channel is chosen by the text of Temp: T1, T2 or their difference, so readings of
        // 30.0 and 25.0 give 5.0; any other text throws.
        if (trigger.Temp.ToString() == "T1")
        {
            return thermometer.GetTemperature(1);
        }
        if (trigger.Temp.ToString() == "T2")
        {
            return thermometer.GetTemperature(2);
        }
        if (trigger.Temp.ToString() == "T1-T2")
        {
            return thermometer.GetTemperature(1) - thermometer.GetTemperature(2);
        }
        throw new ArgumentException();
    }

    private IterationWaiter.Action GetAction(IThermoTrigger trigger)
    {
        // Action text must be TRIG, NOP or END; any other text throws, after the delay has passed
        // and the index has advanced.
        if (trigger.Action.ToString() == "TRIG")
        {
            return IterationWaiter.Action.Trig;
        }
        if (trigger.Action.ToString() == "NOP")
        {
            return IterationWaiter.Action.Nop;
        }
        if (trigger.Action.ToString() == "END")
        {
            return IterationWaiter.Action.End;
        }
        throw new ArgumentException();
    }

    private bool Evaluate(IThermoTrigger trigger, double temp)
    {
        // The band is inclusive at both ends, so center 25 and radius 0.5 accept readings from
        // 24.5 through 25.5.
        return trigger.Center.Value - trigger.Radius.Value
                <= temp && temp <= trigger.Center.Value + trigger.Radius.Value;
    }

    private bool WaitDelay(IThermoTrigger trigger)
    {
        // Delay.Value is taken as seconds and measured against the wall clock.
        DateTime limit = DateTime.Now.AddSeconds((double)trigger.Delay.Value);
        TimerCallback callback = new TimerCallback(tick);
        // The timer fires at once and then every second to signal StateChanged during the delay;
        // the loop rechecks the break flag and updates Remain every 100 ms.
        Timer timer = new Timer(callback, this, TimeSpan.Zero, TimeSpan.FromSeconds(1.0f));
        try
        {
            while (DateTime.Compare(DateTime.Now, limit) < 0)
            {
                if (breaking)
                {
                    return false;
                }
                remain = limit - DateTime.Now;
                Thread.Sleep(100);
            }
        }
        finally
        {
            timer.Dispose();
        }
        return true;
    }

    private void tick(object waiter)
    {
        ((ThermometerIterationWaiter)waiter).stateChanged.Set();
    }

    private IThermoTriggerList thermoTriggerList;
    private IThermometer thermometer;
    private int currentIndex;
    private AutoResetEvent stateChanged;
    private IterationWaiter.State waiting;
    private bool breaking;
    private TimeSpan remain;
}

}
