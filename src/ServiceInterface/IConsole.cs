using System;
using System.Threading;
using Agilent.B1500.Test.Products.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// Runs the working fixture: single runs, iterations, debugging, abort, and the handshakes.
    /// </summary>
    public interface IConsole
    {
        States State { get; }
        AutoResetEvent StateChanged { get; }
        event EventHandler ActiveChanged;

        /// <summary>
        /// Set by the console when data is ready; the host acknowledges by setting the syncer.
        /// </summary>
        AutoResetEvent DataReadyAsserter { get; }
        AutoResetEvent DataReadySyncer { get; }

        IIterationFramework Iteration { get; }
        IThermoTriggerList ThermoTriggerList { get; }
        IFreeRunControl FreeRunControl { get; }
        Exception RuntimeException { get; }
        ITestRecord LastRecord { get; }
        ITestRecord NoResultsListRecord { get; }
        bool AutoExcelExportEnabled { get; set; }
        bool AutoImageExportEnabled { get; set; }
        bool AutoParametersExportEnabled { get; set; }

        void Run();
        void RunOn();
        void StartIteration();
        void BreakIteration();
        void Abort();
        void AbortComminucation();
        void AssertDebugMode();
        void ClearDebugMode();
        void ThrowRuntimeException();

        /// <summary>
        /// Called by the host after it has written an export file.
        /// </summary>
        void ExportFileExecuted();
    }

    public enum States
    {
        Idling,
        Busy,
        Iterating,
        Aborting
    }

    /// <summary>
    /// Free-run mode: results are kept only as the last result until SaveLastData records it.
    /// </summary>
    public interface IFreeRunControl
    {
        bool FreeRunning { get; }
        AutoResetEvent DataSecured { get; }
        AutoResetEvent DataRecorded { get; }
        AutoResetEvent DataCleared { get; }

        void TurnOn();
        void TurnOff();
        bool TestDataSecured();
        void SaveLastData();
    }
}
