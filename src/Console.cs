/*
 * Runs test setups on two long-lived worker threads for a console driven through IConsole. Run,
 * RunOn and StartIteration first check, under stateMutex, that the console is idle and online.
 * They then set it Busy, preset the working fixture through the free-run control and release one
 * worker through its AutoResetEvent. The worker runs the setup once or iterates it, keeps the
 * first failure in runtimeException, idles the ports and always returns the state to Idling. It
 * commits the library transaction unless a function-library failure rolled it back. Instrument
 * errors from the global Cuio ErrorUnhandled event go to HandleErrorOnSpa during a run, which
 * aborts it, or to HandleIdlingErrorOnSpa while idle with standby or an external resource active,
 * which may switch standby off.
 */
using System;
using System.Threading;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Products.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
	/// <summary>
	/// The constructor starts both worker threads, and each loop returns only after its event is
	/// set while disposing is true, so the threads end only through Dispose.
	/// </summary>
	public class Console : AutoMarshalByRefObject, IDisposable, IConsole
	{                                                      
		/// <summary>
		/// Length of each wait in AssertDataReady, so a thread blocked on the data handoff
		/// re-checks disposing every 5 seconds.
		/// </summary>
		private static readonly TimeSpan shellPollingSpan = TimeSpan.FromSeconds(5);                                     

		private TestSetupFixtureSet fixtures;
		private IterationFramework iteration;
		private IThermoTriggerList thermoTriggerList;
		private IPortControl portControl;
		/// <summary>
		/// Guards portControl calls, errorUnhandled and the switching of handlers on
		/// Cuio.ErrorUnhandled.
		/// </summary>
		private readonly object portControlSync;
		/// <summary>
		/// Set by Run, RunOn, StartIteration and AssertDebugMode on the caller's thread, and
		/// cleared to null by a worker's finally block when the run ends.
		/// </summary>
		private TestSetupFixture working;
		/// <summary>
		/// Non-null only between AssertDebugMode and ClearDebugMode.
		/// </summary>
		private TestSetupFixture debugging;
		private ICalibration calibration;
		private IStandbyChannelControl standbyControl;
		private FreeRunControl freeRunControl;
		private IExternalResourceControlCollection externalResourceControl;
		/// <summary>
		/// Volatile because IsAborting and ExportFileExecuted read it without taking stateMutex.
		/// </summary>
		private volatile States state;
		/// <summary>
		/// A Mutex can be re-entered by the thread that owns it, which ClearDebugMode relies on
		/// when it reads State while already holding it.
		/// </summary>
		private Mutex stateMutex;
		private AutoResetEvent stateChanged;
		/// <summary>
		/// Set when a fixture raises DataReady; the raising thread then blocks until a consumer
		/// sets dataReadySyncer.
		/// </summary>
		private AutoResetEvent dataReadyAsserter;
		private AutoResetEvent dataReadySyncer;
		/// <summary>
		/// Holds the first error of a run, because SetRuntimeException ignores later ones; only the
		/// StandbyOff overloads overwrite it.
		/// </summary>
		private Exception runtimeException;
		private readonly object runtimeExceptionSync;
		/// <summary>
		/// Raised by HandleErrorOnSpa during a run and turned into runtimeException by
		/// HandleUnhandledError.
		/// </summary>
		private volatile bool errorUnhandled;
		private TestRecord lastRecord;
		/// <summary>
		/// Unlike lastRecord, this takes records with an empty key too and is handed out once
		/// through NoResultsListRecord.
		/// </summary>
		private TestRecord noResultsListRecord;
		private volatile bool disposing;
		private StaConsoleStatus staConsoleStatus;
		private AutoResetEvent runWorkingSetupAsserter;
		private AutoResetEvent iterateWorkingSetupAsserter;

		private event EventHandler activeChanged;

		public Console(TestSetupFixtureSet fixtures,
		               IterationFramework iteration,
		               ThermoTriggerList thermoTriggerList,
		               IPortControl portControl,
		               ICalibration calibration,
		               IStandbyChannelControl standbyControl,
		               IExternalResourceControlCollection externalResourceControl)
		{
			// thermoTriggerList is left out of the null check, so it may be null.
			Throw.ForNullArgs(new Object[]{ fixtures, iteration, portControl, calibration, standbyControl, externalResourceControl });

			(this.fixtures = fixtures).SetupRecorded += RecordLast;
			this.iteration = iteration;
			this.thermoTriggerList = thermoTriggerList;
			working = null;
			debugging = null;
			this.portControl = portControl;
			portControlSync = new Object();
			this.calibration = calibration;
			this.standbyControl = standbyControl;
			// Standby and external-resource changes re-evaluate the idle handler: CommandIssuing
			// detaches it for the length of a command and CommandIssued reattaches it if still
			// needed.
			this.standbyControl.StandbyStateChanged += ResumeSpaIdlingErrorHandling;
			this.standbyControl.CommandIssuing += SuspendSpaIdlingErrorHandling;
			this.standbyControl.CommandIssued += ResumeSpaIdlingErrorHandling;
			freeRunControl = new FreeRunControl();
			this.externalResourceControl = externalResourceControl;
			this.externalResourceControl.ActiveChanged += ResumeSpaIdlingErrorHandling;
			this.externalResourceControl.CommandIssuing += SuspendSpaIdlingErrorHandling;
			this.externalResourceControl.CommandIssued += ResumeSpaIdlingErrorHandling;
			state = States.Idling;
			stateMutex = new Mutex();
			stateChanged = new AutoResetEvent(false);
			dataReadyAsserter = new AutoResetEvent(false);
			dataReadySyncer = new AutoResetEvent(false);
			runtimeException = null;
			runtimeExceptionSync = new Object();
			errorUnhandled = false;
			lastRecord = null;
			noResultsListRecord = null;
			disposing = false;
			staConsoleStatus = new StaConsoleStatus();
			// An empty delegate lets the State setter invoke activeChanged without a null check.
			activeChanged = delegate { };
			
			// Idle error handling applies from the start when standby is already in operation or
			// an external resource is already active.
			if (this.standbyControl.InOperation || this.externalResourceControl.Active)
				GlobalContext.Context.Cuio.ErrorUnhandled += HandleIdlingErrorOnSpa;

			// Both events exist before the threads start, because each thread waits on its event
			// at once.
			runWorkingSetupAsserter = new AutoResetEvent(false);
			iterateWorkingSetupAsserter = new AutoResetEvent(false);
			(new Thread(RunWorkingTestSetup)).Start();
			(new Thread(IterateWorkingTestSetup)).Start();
		}
		
#region IConsole

		/// <summary>
		/// The getter takes the mutex, but the setter does not, and it raises ActiveChanged on
		/// every assignment, even an unchanged value.
		/// </summary>
		public States State { get { stateMutex.WaitOne(); try { return state; } finally { stateMutex.ReleaseMutex(); } } 
		                      set { state = value; activeChanged.Invoke(this, EventArgs.Empty); } }
		public AutoResetEvent StateChanged { get { return stateChanged; } }
		public AutoResetEvent DataReadyAsserter { get { return dataReadyAsserter; } }
		public AutoResetEvent DataReadySyncer { get { return dataReadySyncer; } }
		public event EventHandler ActiveChanged { add { activeChanged += value; } remove { activeChanged -= value; } }	
		IIterationFramework IConsole.Iteration { get { return iteration; } }
		public IterationFramework Iteration { get { return iteration; } }
		IThermoTriggerList IConsole.ThermoTriggerList { get { return thermoTriggerList; } }
		public Exception RuntimeException { get { return runtimeException; } }
		public ITestRecord LastRecord { get { return lastRecord; } }
		public IFreeRunControl FreeRunControl { get { return freeRunControl; } }
		/// <summary>
		/// Read-once: the first read returns the stocked record and clears it, so a second read
		/// gives null until the next SetupRecorded.
		/// </summary>
		public ITestRecord NoResultsListRecord { get { ITestRecord stockedRecord = noResultsListRecord; noResultsListRecord = null; return stockedRecord; } }
		public bool AutoExcelExportEnabled { get; set; }
		public bool AutoImageExportEnabled { get; set; }
		public bool AutoParametersExportEnabled { get; set; }
	#region IDisposable
		public void Dispose()
		{
			// disposing is set first, so the workers woken below return instead of starting a run,
			// and AssertDataReady stops waiting.
			disposing = true;
			Abort();
			// Wakes both workers, which end once the current run is over.
			runWorkingSetupAsserter.Set();
			iterateWorkingSetupAsserter.Set();

			externalResourceControl.ActiveChanged -= ResumeSpaIdlingErrorHandling;
			externalResourceControl.CommandIssuing -= SuspendSpaIdlingErrorHandling;
			externalResourceControl.CommandIssued -= ResumeSpaIdlingErrorHandling;
			freeRunControl.Dispose();
			standbyControl.StandbyStateChanged -= ResumeSpaIdlingErrorHandling;
			standbyControl.CommandIssuing -= SuspendSpaIdlingErrorHandling;
			standbyControl.CommandIssued -= ResumeSpaIdlingErrorHandling;
			// Both Cuio handlers are removed whichever one is attached; removing one that is not
			// subscribed has no effect.
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleIdlingErrorOnSpa;
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleErrorOnSpa;
			fixtures.SetupRecorded -= RecordLast;
			staConsoleStatus.Dispose();
		}
	#endregion
		/// <summary>
		/// Returns as soon as the worker is released; the run itself proceeds after stateMutex is
		/// released, and callers watch StateChanged and RuntimeException for its outcome.
		/// </summary>
		public void Run()
		{
			stateMutex.WaitOne();
			try
			{
				// Throws InvalidOperationException unless Idling; it also suspends automatic
				// calibration, and throws CalibratingException if that fails.
				AssertIdling();
				AssertExecutionOperable();
				lastRecord = null;
				noResultsListRecord = null;
				SetState(States.Busy);
				try
				{
					// working is assigned inside the call chain before the worker is released, and
					// the worker is released only if every preset step succeeds; unlike RunOn, the
					// run linkage is renewed here.
					freeRunControl.Preset(working = fixtures.Working).PresetTestInfo().RenewRunLinkage();
					runWorkingSetupAsserter.Set();
				}
				catch (Nls.NlsException e)
				{
					// A failed preset records the error, returns to Idling so another start is
					// allowed, and rethrows to the caller.
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Same as Run except that the existing run linkage is kept, because RenewRunLinkage is not
		/// called.
		/// </summary>
		public void RunOn()
		{
			stateMutex.WaitOne();
			try
			{
				AssertIdling();
				AssertExecutionOperable();
				lastRecord = null;
				noResultsListRecord = null;
				SetState(States.Busy);
				try
				{
					freeRunControl.Preset(working = fixtures.Working).PresetTestInfo();
					runWorkingSetupAsserter.Set();
				}
				catch (Nls.NlsException e)
				{
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Does nothing unless the state is Busy, Iterating or Aborting. A NullReferenceException is
		/// swallowed because working can already be null when the worker thread has just finished.
		/// A further call while Aborting aborts the iteration again, which force-kills its helpers.
		/// </summary>
		public void Abort()
		{
			stateMutex.WaitOne();
			try
			{
				switch (state)
				{
					case States.Busy:
					case States.Iterating:
						// The state changes to Aborting before anything is aborted, so IsAborting
						// and ExportFileExecuted see it while the iteration and setup unwind.
						SetState(States.Aborting);
						iteration.Abort();
						try
						{
							working.Setup.Abort();
							// Preset fixtures are also flagged, in addition to the setup abort.
							if (working is IPresetTestSetupFixture)
							((IPresetTestSetupFixture)working).Aborting = true;
						}
						catch (NullReferenceException)
						{}
						break;
					case States.Aborting:
						iteration.Abort();
						break;
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Forwards to the external resources without touching the console state.
		/// </summary>
		public void AbortComminucation()
		{
			externalResourceControl.AbortCommunication();
		}

		/// <summary>
		/// Like Run, but releases the iterating worker, which repeats the setup as chosen in
		/// IterateWorkingTestSetup.
		/// </summary>
		public void StartIteration()
		{
			stateMutex.WaitOne();
			try
			{
				AssertIdling();
				AssertExecutionOperable();
				lastRecord = null;
				noResultsListRecord = null;
				SetState(States.Busy);
				try
				{
					freeRunControl.Preset(working = fixtures.Working).PresetTestInfo();
					iterateWorkingSetupAsserter.Set();
				}
				catch (Nls.NlsException e)
				{
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
					SetState(States.Idling);
					throw e;
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Only breaks the iteration; the state stays Busy or Iterating until the worker ends and
		/// sets Idling.
		/// </summary>
		public void BreakIteration()
		{
			stateMutex.WaitOne();
			try
			{
				switch (state)
				{
					case States.Busy:
					case States.Iterating:
						iteration.Break();
						break;
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Debug mode uses no worker thread: the console stays Busy with run error handling active
		/// until ClearDebugMode, and noResultsListRecord is not reset here.
		/// </summary>
		public void AssertDebugMode()
		{
			stateMutex.WaitOne();
			try
			{
				AssertIdling();
				AssertExecutionOperable();
				(debugging = freeRunControl.Preset(working = fixtures.Working)).DataReady -= AssertDataReady;
				debugging.DataReady += AssertDataReady;
				ClearRuntimeException();
				lastRecord = null;
				SetState(States.Busy);
				debugging.PresetTestInfo();
				EnableSpaErrorHandling();
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		public void ClearDebugMode()
		{
			stateMutex.WaitOne();
			try
			{
				if (debugging == null) return;
				// Reads State, which takes stateMutex again; this works only because the owning
				// thread may re-enter a Mutex.
				if (State == States.Idling) return;
				try
				{
					try
					{
						debugging.EndDebugging();
					}
					finally
					{
						// Pending instrument errors are recorded and ports idled even when
						// EndDebugging throws; the outer finally then always returns to Idling.
						HandleUnhandledError();
						IdlePorts();
					}
				}
				finally
				{
					DisableSpaErrorHandling();
					debugging.DataReady -= AssertDataReady;
					debugging = null;
					SetState(States.Idling);
				}
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Reads the volatile field without the mutex, so the answer may already be stale.
		/// </summary>
		public bool IsAborting() { return state == States.Aborting; }

		/// <summary>
		/// Does not clear the stored exception; it is thrown again on each call until the next run
		/// or debug session clears it.
		/// </summary>
		public void ThrowRuntimeException() 
		{
			stateMutex.WaitOne();
			try
			{
				if (runtimeException == null) return;
				throw runtimeException;
			}
			finally
			{
				stateMutex.ReleaseMutex();
			}
		}
		
		private void ClearRuntimeException()
		{
			lock(runtimeExceptionSync)
			{
				runtimeException = null;
				errorUnhandled = false;
			}
		}
		
		/// <summary>
		/// First one wins: if RunSetup fails with A and IdlePorts later fails with B,
		/// runtimeException stays A. A null e is ignored.
		/// </summary>
		private void SetRuntimeException(Exception e)
		{
			lock(runtimeExceptionSync)
			{
				if (e != null)
					if (runtimeException == null)
						runtimeException = e;
			}
		}
		
		/// <summary>
		/// The StandbyOff overloads replace any stored error with a standby-off wrapper, then
		/// switch standby off and idle the ports outside the lock.
		/// </summary>
		private void StandbyOffAndSetRuntimeException(GenericSetupException e)
		{
			lock(runtimeExceptionSync)
				runtimeException = new HighVoltageStandbyOffException((SetupException)e);
			standbyControl.StandbyOff();
			portControl.Idle();
		}
		
		private void StandbyOffAndSetRuntimeException(InterlockOpenException e)
		{
			lock(runtimeExceptionSync)
				runtimeException = new HighVoltageStandbyOffException((SetupException)e);
			standbyControl.StandbyOff();
			portControl.Idle();
		}
		
		private void StandbyOffAndSetRuntimeException(EmergencyResetException e)
		{
			lock(runtimeExceptionSync)
				runtimeException = new EmergencyStandbyOffException((SetupException)e);
			standbyControl.StandbyOff();
			portControl.Idle();
		}
		
		private void StandbyOffAndSetRuntimeException(ExternalResourceCommunicationException e)
		{
			lock(runtimeExceptionSync)
				runtimeException = new EmergencyStandbyOffException((SetupException)e);
			standbyControl.StandbyOff();
			portControl.Idle();
		}
		
		/// <summary>
		/// An external-resource failure switches standby off only while standby is in operation;
		/// otherwise it is recorded first-wins.
		/// </summary>
		private void StandbyOffIfAnyAndSetRuntimeException(ExternalResourceCommunicationException e)
		{
			if (standbyControl.InOperation)
                StandbyOffAndSetRuntimeException(e);
            else
                SetRuntimeException(e);
		}
		
		/// <summary>
		/// Calibration is suspended only once the state check has passed.
		/// </summary>
		private void AssertIdling()
		{
			if (State != States.Idling) throw new InvalidOperationException("Not idling.");
			if (!SuppressAutomaticCalibration()) throw new CalibratingException();
		}

		/// <summary>
		/// Worker loop that lives until Dispose and is released once per Run or RunOn
		/// through runWorkingSetupAsserter. The finally block always returns the console to Idling
		/// and commits the library transaction unless a library failure rolled it back.
		/// </summary>
		private void RunWorkingTestSetup()
		{
			do
			{
				// A Set that arrives before this thread is back at WaitOne leaves the event
				// signalled, so that start is not lost.
				runWorkingSetupAsserter.WaitOne();
				if (disposing) return;
				var transaction = Library.LibraryManager.BeginTransaction();
				// From here until the finally block, instrument errors go to HandleErrorOnSpa, and
				// the idle handler is detached.
				EnableSpaErrorHandling();
				try
				{
					ClearRuntimeException();
					try
					{
						if (working != null)
						{
							working.ExportExcelEnabled = AutoExcelExportEnabled;
							working.ExportImageEnabled = AutoImageExportEnabled;
							working.ExportParametersEnabled = AutoParametersExportEnabled;
							// Subscribed per run and removed in the finally block, so the fixture
							// holds no handler once the run ends.
							working.DataReady += AssertDataReady;
							working.RunSetup();
						}
					}
					finally
					{
						// Runs before the catch blocks, so a pending instrument error is recorded
						// first and, being first, outlasts the exception RunSetup threw, unless a
						// StandbyOff overload overwrites it.
						HandleUnhandledError();
					}
				}
				catch (ExternalResourceCommunicationException e)
				{
					AbortCommunication(e);
					StandbyOffIfAnyAndSetRuntimeException(e);
				}
				catch (Library.ServiceInterface.FunctionLibraryException e)
				{
					// Only a function-library failure rolls back the transaction, and the finally
					// block then does not commit it.
					transaction.Rollback();
					transaction = null;
					SetRuntimeException(e);
				}
				catch (Nls.NlsException e)
				{
					SetRuntimeException(e);
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
				}
				finally
				{
					try
					{
						if (working != null)
                        {
							working.DataReady -= AssertDataReady;
							working = null;
						}
						// IdlePorts may reattach the idle handler; the next finally then removes
						// the run handler in every case, including when IdlePorts left it attached
						// because nothing was active.
						IdlePorts();
					}
					finally
					{
						DisableSpaErrorHandling();
						// Commit happens before stateMutex is released, so a new start waiting on
						// the mutex sees Idling only after the transaction is committed.
						stateMutex.WaitOne();
						try
						{
							SetState(States.Idling);
						}
						finally
						{
							if (transaction != null) transaction.Commit();
							stateMutex.ReleaseMutex();
						}
					}
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			} while (true);
		}
		
		/// <summary>
		/// Mirrors RunWorkingTestSetup, but marks records unsecured for the run and secured again
		/// afterwards, and copies the export flags to the iteration framework too.
		/// </summary>
		private void IterateWorkingTestSetup()
		{
			do
			{
				iterateWorkingSetupAsserter.WaitOne();
				if (disposing) return;
				var transaction = Library.LibraryManager.BeginTransaction();
				EnableSpaErrorHandling();
				try
				{
					ClearRuntimeException();
					try
					{
						if (working != null)
						{
							working.UnsecureRecords();
							working.DataReady += AssertDataReady;
							working.ExportExcelEnabled = AutoExcelExportEnabled;
							working.ExportImageEnabled = AutoImageExportEnabled;
							working.ExportParametersEnabled = AutoParametersExportEnabled;
							iteration.ExportExcelEnabled = AutoExcelExportEnabled;
							iteration.ExportImageEnabled = AutoImageExportEnabled;
							iteration.ExportParametersEnabled = AutoParametersExportEnabled;
							// A self-iterative setup is invoked once and repeats itself; in
							// free-run mode the framework iterates without a set count; otherwise
							// it uses its own iteration settings. Every pass goes through
							// InvokeWorkingTestSetup.
							if (working.SelfIterative) InvokeWorkingTestSetup();
							else if (freeRunControl.FreeRunning) iteration.IterateForever(InvokeWorkingTestSetup);
							else iteration.Iterate(InvokeWorkingTestSetup);
						}
					}
					finally
					{
						HandleUnhandledError();
					}
				}
				catch (ExternalResourceCommunicationException e)
				{
					AbortCommunication(e);
					StandbyOffIfAnyAndSetRuntimeException(e);
				}
				catch (Library.ServiceInterface.FunctionLibraryException e)
				{
					transaction.Rollback();
					transaction = null;
					SetRuntimeException(e);
				}
				catch (Nls.NlsException e)
				{
					SetRuntimeException(e);
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
				}
				finally
				{
					try
					{
						if (working != null)
                        {
							working.DataReady -= AssertDataReady;
							// Pairs with UnsecureRecords above; both happen only when a working
							// fixture existed.
							working.SecureRecords();
							working = null;
						}
						IdlePorts();
					}
					finally
					{
						DisableSpaErrorHandling();
						stateMutex.WaitOne();
						try
						{
							SetState(States.Idling);
						}
						finally
						{
							if (transaction != null) transaction.Commit();
							stateMutex.ReleaseMutex();
						}
					}
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			} while (true);
		}
		
		/// <summary>
		/// Only Busy and Idling update staConsoleStatus; any other value is ignored, with no state
		/// change or signal. stateChanged is an AutoResetEvent, so each Set releases one waiter.
		/// </summary>
		private void SetState(States state)
		{
			switch (state)
			{
				case States.Busy: State = state; stateChanged.Set(); staConsoleStatus.SetBusy(); break;
				case States.Idling: State = state; stateChanged.Set(); staConsoleStatus.SetIdling(); break;
				case States.Aborting: State = States.Aborting; stateChanged.Set(); break;
			}
		}

		/// <summary>
		/// Called at the end of every run and debug session; OfflineOperationException is ignored,
		/// and any other failure is recorded first-wins.
		/// </summary>
		private void IdlePorts()
		{
			EnableSpaIdlingErrorHandling();
			try
			{
				lock(portControlSync) portControl.Idle(false);
			}
			catch (OfflineOperationException) {}
			catch (Exception e)
			{
				SetRuntimeException(e);
			}
		}

		/// <summary>
		/// Renews the run linkage on each pass. The finally block throws any recorded error in
		/// place of RunSetup's result or exception, so an error recorded by an error handler or
		/// IdlePorts ends the iteration.
		/// </summary>
		private bool InvokeWorkingTestSetup()
		{
			working.RenewRunLinkage();
			try { return working.RunSetup(); }
			finally { if (runtimeException != null) throw runtimeException; }
		}
		
		/// <summary>
		/// Runs on the thread that raised DataReady and holds it until a consumer sets
		/// dataReadySyncer or Dispose sets disposing, waiting in 5-second slices.
		/// </summary>
		private void AssertDataReady(Object sender, EventArgs e)
		{
			dataReadyAsserter.Set();
			do {} while (!disposing && !dataReadySyncer.WaitOne(shellPollingSpan, true));
		}
		
		private Boolean SuppressAutomaticCalibration()
		{
			// Short-circuits: when Suspend returns false, Calibrating is not read.
			return calibration.Automation.Suspend() && !calibration.Calibrating;
		}
		
		/// <summary>
		/// A record whose key is Guid.Empty updates only noResultsListRecord; lastRecord keeps the
		/// previous one.
		/// </summary>
		private void RecordLast(Object sender, TestRecord.EventArgs args)
		{
			if (args.Record.Key != Guid.Empty)
				lastRecord = args.Record;
			noResultsListRecord = args.Record;
		}
		
		/// <summary>
		/// Takes stateMutex inside Abort while portControlSync is held.
		/// </summary>
		private void HandleErrorOnSpa(Object sender, EventArgs args)
		{
			lock(portControlSync)
			{
				errorUnhandled = true;
				Abort();
			}
		}
		
		/// <summary>
		/// Any error thrown by ThrowOnErrorNoClear is recorded first-wins, and the flag is cleared
		/// either way, so later calls do nothing until HandleErrorOnSpa raises it again.
		/// </summary>
		private void HandleUnhandledError()
		{
			lock(portControlSync)
			if (errorUnhandled)
			{
				try
				{
					portControl.ThrowOnErrorNoClear();
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
				}
				finally
				{
					errorUnhandled = false;
				}
			}
		}
		
		/// <summary>
		/// Errors that need standby off are mapped to standby-off wrappers, the rest are recorded
		/// as they are, and Abort follows in every case, which has no effect while Idling.
		/// </summary>
		private void HandleIdlingErrorOnSpa(Object sender, EventArgs args)
		{
			lock(portControlSync)
			{
				try
				{
					portControl.ThrowOnErrorNoClear();
				}
				catch (ExternalResourceCommunicationException e)
				{
					AbortCommunication(e);
					StandbyOffIfAnyAndSetRuntimeException(e);
				}
				catch (EmergencyResetException e)
				{
					StandbyOffAndSetRuntimeException(e);
                }
				catch (GenericSetupException e)
				{
                    // A generic setup error switches standby off only when standbyControl reports
                    // it as mandatory.
                    if (standbyControl.MandatoryStandbyOffRequired(e))
                        StandbyOffAndSetRuntimeException(e);
                    else
                        SetRuntimeException(e);
                }
                catch (InterlockOpenException e)
				{
					StandbyOffAndSetRuntimeException(e);
				}
				catch (Exception e)
				{
					SetRuntimeException(e);
				}
				Abort();
			}
		}
		
		/// <summary>
		/// Swaps the handlers for the length of a run: errors abort the run instead of taking the
		/// idle path.
		/// </summary>
		private void EnableSpaErrorHandling()
		{
			GlobalContext.Context.Cuio.ErrorUnhandled += HandleErrorOnSpa;
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleIdlingErrorOnSpa;
		}
		
		private void DisableSpaErrorHandling()
		{
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleErrorOnSpa;
		}

		/// <summary>
		/// When neither standby nor an external resource is active, the subscriptions are left
		/// unchanged.
		/// </summary>
		private void EnableSpaIdlingErrorHandling()
		{
			lock (portControlSync)
				if (standbyControl.InOperation || externalResourceControl.Active)
				{
					GlobalContext.Context.Cuio.ErrorUnhandled += HandleIdlingErrorOnSpa;
					GlobalContext.Context.Cuio.ErrorUnhandled -= HandleErrorOnSpa;
				}
		}

		/// <summary>
		/// Removing before adding limits this path to one idle subscription. External resources
		/// become inoperable while standby is in operation.
		/// </summary>
		private void ResumeSpaIdlingErrorHandling(Object sender, EventArgs args)
		{
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleIdlingErrorOnSpa;
			lock (portControlSync)
			{
				externalResourceControl.Operable = !standbyControl.InOperation;
				if (standbyControl.InOperation || externalResourceControl.Active)
					GlobalContext.Context.Cuio.ErrorUnhandled += HandleIdlingErrorOnSpa;
			}
		}

		private void SuspendSpaIdlingErrorHandling(Object sender, EventArgs args)
		{
			GlobalContext.Context.Cuio.ErrorUnhandled -= HandleIdlingErrorOnSpa;
		}

		private void AssertExecutionOperable()
		{
			GlobalContext.Context.Cuio.AssertOnline();
		}
		
		/// <summary>
		/// Rethrows only to dispatch on the runtime type. A chained exception is walked along its
		/// InnerException chain, recursing into each ExternalResourceCommunicationException and
		/// skipping other types; any subtype not listed becomes a NotSupportedException.
		/// </summary>
		private void AbortCommunication(ExternalResourceCommunicationException ce)
		{
			try
			{
				throw ce;
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.ChainedExternalResourceCommunicationException e)
			{
				// Example: Chained wrapping Hvce wrapping IOException forwards the Hvce exception
				// and skips the IOException.
				for (Exception ie = e.InnerException; ie != null; ie = ie.InnerException)
				{
					try
					{
						throw ie;
					}
					catch (ExternalResourceCommunicationException ece)
					{
						AbortCommunication(ece);
					}
					catch {}
				}
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.AgN1258ACommunicationException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.PowerFixtureCommunicationException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.HvceCommunicationException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.UhveCommunicationException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.DeviceCapacitanceSelectorCommunicationException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface.MainFrameResetException e)
			{
				externalResourceControl.AbortCommunication((ExternalResourceCommunicationException)e);
			}
			catch (ExternalResourceCommunicationException e)
			{
				throw new NotSupportedException(e.ToString());
			}
		}
#endregion

#region Internal

		public void ExportFileExecuted()
		{
			Boolean wasWorking = false;
			// Read once, because the worker thread clears working when its run ends.
			TestSetupFixture exporting = working;

			if (exporting != null)
				wasWorking = exporting.ExportFileExecuted();

			// Example: with no working fixture, the iteration is notified. If the fixture returns
			// true while Busy, it is not. While Aborting, the iteration is notified even after the
			// fixture handled the export.
			if ( !wasWorking || state == States.Aborting)
				iteration.ExportFileExecuted();
		}

#endregion
	}
}
