/*
 * Stands in for a waiter that never waits: Waiting returns Trig at once, State is always Idle,
 * WaitIndex is zero and Remain is zero. Reset, Break and Abort do nothing. StateChanged starts
 * unsignalled and nothing here sets it. All members are explicit interface implementations, so
 * callers reach them only through IIterationWaiter.
 */
using System;
using System.Threading;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Test.Bench
{

public class NullIterationWaiter : AutoMarshalByRefObject,
        IIterationWaiter
{
    public NullIterationWaiter()
    {
        stateChanged = new AutoResetEvent(false);
    }

    AutoResetEvent IIterationWaiter.StateChanged
    {
        get { return stateChanged; }
    }

    int IIterationWaiter.WaitIndex
    {
        get { return 0; }
    }

    IterationWaiter.State IIterationWaiter.State
    {
        get { return IterationWaiter.State.Idle; }
    }

    TimeSpan IIterationWaiter.Remain
    {
        get { return TimeSpan.Zero; }
    }

    void IIterationWaiter.Reset()
    {
    }

    IterationWaiter.Action IIterationWaiter.Waiting()
    {
        return IterationWaiter.Action.Trig;
    }

    void IIterationWaiter.Break()
    {
    }

    void IIterationWaiter.Abort()
    {
    }

    private AutoResetEvent stateChanged;
}

}
