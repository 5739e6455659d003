/*
 * Tracks the free-run mode of the shared test result setup and turns fixture events into three
 * auto-reset signals that other threads can wait on. Free running means
 * TestResultManager.Setup.Recording is false, while TurnOn and TurnOff change only the Preserving
 * flag. Preset attaches at most one fixture, and only while free running. It routes SetupRecorded
 * to DataSecured and LastResultCleared to DataCleared. SaveLastData forces recording on for one
 * flush and reroutes SetupRecorded to DataRecorded for its length. After Dispose, every public
 * member declared here except Dispose throws ObjectDisposedException.
 */
using System;
using System.Threading;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.InterOpModels;

namespace Agilent.B1500.Test.Bench
{
public class FreeRunControl : AutoMarshalByRefObject,
        IFreeRunControl, IDisposable
{
    public FreeRunControl()
    {
        // No fixture is attached until Preset runs in free-run mode; until then TestDataSecured
        // returns false and SaveLastData returns at once.
        fixture = null;
        // Each signal is an AutoResetEvent: one Set releases a single waiter and then resets, so a
        // signal raised while nobody waits is kept for the next waiter only.
        dataSecured = new AutoResetEvent(false);
        dataRecorded = new AutoResetEvent(false);
        dataCleared = new AutoResetEvent(false);
        disposed = false;
    }

    public bool FreeRunning
    {
        get
        {
            AssertNotDisposed();
            return IsFreeRunning();
        }
    }

    public AutoResetEvent DataSecured
    {
        get
        {
            AssertNotDisposed();
            return dataSecured;
        }
    }

    public AutoResetEvent DataRecorded
    {
        get
        {
            AssertNotDisposed();
            return dataRecorded;
        }
    }

    public AutoResetEvent DataCleared
    {
        get
        {
            AssertNotDisposed();
            return dataCleared;
        }
    }

    public void TurnOn()
    {
        AssertNotDisposed();
        SwitchToFreeRunMode();
    }

    public void TurnOff()
    {
        AssertNotDisposed();
        SwitchToNormalMode();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public TestSetupFixture Preset(TestSetupFixture fixture)
    {
        AssertNotDisposed();
        // Detach from the previous fixture first so its events stop signalling here, even when the
        // new fixture is not attached.
        if (this.fixture != null)
        {
            this.fixture.SetupRecorded
                    -= NotifyDataSecured;
            this.fixture.LastResultCleared
                    -= NotifyDataCleared;
            this.fixture = null;
        }
        // Here fixture is the parameter, not the field; a null argument or a recording setup
        // leaves nothing attached, yet the argument is still returned as given.
        if (IsFreeRunning() && fixture != null)
        {
            this.fixture = fixture;
            this.fixture.SetupRecorded
                    += NotifyDataSecured;
            this.fixture.LastResultCleared
                    += NotifyDataCleared;
        }
        return fixture;
    }

    public bool TestDataSecured()
    {
        AssertNotDisposed();
        if (fixture == null)
        {
            return false;
        }
        return fixture.TestLastResultExists();
    }

    public void SaveLastData()
    {
        AssertNotDisposed();
        if (fixture == null)
        {
            return;
        }
        // Keep the caller's recording flag so the outer finally restores it even if the flush
        // throws; recording is forced on for this flush alone.
        bool recording = TestResultManager.Setup.Recording;
        TestResultManager.Setup.Recording = true;
        try
        {
            // Swap handlers so a SetupRecorded raised by this flush signals DataRecorded instead
            // of DataSecured; the inner finally swaps them back.
            fixture.SetupRecorded
                    -= NotifyDataSecured;
            fixture.SetupRecorded
                    += NotifyDataRecorded;
            try
            {
                fixture.FlushLastResult();
            }
            finally
            {
                fixture.SetupRecorded
                        -= NotifyDataRecorded;
                fixture.SetupRecorded
                        += NotifyDataSecured;
            }
        }
        finally
        {
            TestResultManager.Setup.Recording = recording;
        }
    }

    protected void Dispose(bool disposing)
    {
        // Dispose(false) does nothing, and a second Dispose(true) is skipped through the disposed
        // flag.
        if (disposing && !disposed)
        {
            if (fixture != null)
            {
                fixture.SetupRecorded
                        -= NotifyDataSecured;
                fixture.LastResultCleared
                        -= NotifyDataCleared;
            }
            dataSecured.Close();
            dataRecorded.Close();
            dataCleared.Close();
            disposed = true;
        }
    }

    private bool IsFreeRunning()
    {
        return !TestResultManager.Setup.Recording;
    }

    private void SwitchToFreeRunMode()
    {
        TestResultManager.Setup.Preserving = false;
    }

    private void SwitchToNormalMode()
    {
        TestResultManager.Setup.Preserving = true;
    }

    private void NotifyDataSecured(object sender, TestRecord.EventArgs e)
    {
        dataSecured.Set();
    }

    private void NotifyDataRecorded(object sender, TestRecord.EventArgs e)
    {
        dataRecorded.Set();
    }

    private void NotifyDataCleared(object sender, EventArgs e)
    {
        dataCleared.Set();
    }

    private void AssertNotDisposed()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(
                    this.ToString());
        }
    }

    private TestSetupFixture fixture;
    private AutoResetEvent dataSecured;
    private AutoResetEvent dataRecorded;
    private AutoResetEvent dataCleared;
    private bool disposed;
}

}
