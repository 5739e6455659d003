/*
 * Keeps one process-wide TestBench and the persisted modules it is built from in static fields.
 * The bench is built lazily on first access, after calibration is suspended, subordinate
 * configurations and the matrix profile are restored and SMU zero cancel is cleared; missing
 * modules come from their default stored instances or are built new. Terminate, Reset and Sync
 * each run in one library transaction that rolls back on failure: Terminate saves and drops
 * modules, Reset drops them unsaved, and Sync saves what is loaded and loads what is missing.
 * Subordinate managers go through the same operations.
 */
using System;

using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.AgB220xA.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Logging;
using Agilent.B1500.Logging.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Test.Bench
{
    public class TestBenchManager
    {
        private delegate void Procedure();

        /// <summary>
        /// Created by Bench or Sync and cleared, after disposal, by Terminate and Reset.
        /// </summary>
        private static TestBench bench = null;

        private static IterationFramework iterationFramework = null;

        private static AnalysisSuiteControl analysisControl = null;

        private static ThermoTriggerList thermoTriggerList = null;

        private static Options options = null;

        private static GlobalVariableSetup globalVariables = null;

        /// <summary>
        /// Subordinate managers are reset once when the class is first used, before any bench
        /// exists.
        /// </summary>
        static TestBenchManager()
        {
            ResetSubordinates();
        }

        public static TestBench Bench
        {
            get
            {
                // The first read builds the bench; later reads return the same instance until
                // Terminate or Reset clears it.
                return bench != null ? bench : bench = CreateTestBench();
            }
        }

        public static void Terminate()
        {
            ITransaction transaction = LibraryManager.BeginTransaction();
            try
            {
                // Subordinate managers terminate first, then the bench is disposed, then each
                // loaded module is saved and cleared.
                TerminateSubordinates();

                if (bench != null)
                {
                    bench.Dispose();
                    bench = null;
                }

                if (iterationFramework != null)
                {
                    iterationFramework.Save();
                    iterationFramework = null;
                }

                if (analysisControl != null)
                {
                    ((FunctionModule)analysisControl).Save();
                    analysisControl = null;
                }

                if (thermoTriggerList != null)
                {
                    thermoTriggerList.Save();
                    thermoTriggerList = null;
                }

                if (options != null)
                {
                    options.Save();
                    options = null;
                }
            }
            catch
            {
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null) transaction.Commit();
            }
        }

        public static void Reset()
        {
            ITransaction transaction = LibraryManager.BeginTransaction();
            try
            {
                if (bench != null)
                {
                    bench.Dispose();
                    bench = null;
                }

                // Modules are dropped without being saved, so the next CreateTestBench or Sync
                // recalls them from storage.
                iterationFramework = null;

                analysisControl = null;

                thermoTriggerList = null;

                options = null;

                globalVariables = null;

                // Runs after the local state is cleared; a failure here rolls back the
                // transaction.
                ResetSubordinates();
            }
            catch
            {
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null) transaction.Commit();
            }
        }

        public static void Sync()
        {
            ITransaction transaction = LibraryManager.BeginTransaction();
            try
            {
                SyncSubordinates();

                if (bench == null)
                {
                    // Building the bench recalls every missing module, so right after a Reset the
                    // checks below find them all set and save them; for example, a null
                    // iterationFramework is recalled inside CreateTestBench and then its else
                    // branch calls Save.
                    bench = CreateTestBench();
                }

                if (iterationFramework == null)
                {
                    iterationFramework = RecallIterationFramework();
                }
                else
                {
                    iterationFramework.Save();
                }

                if (analysisControl == null)
                {
                    analysisControl = RecallAnalysisSuiteControl();
                }
                else
                {
                    ((FunctionModule)analysisControl).Save();
                }

                if (thermoTriggerList == null)
                {
                    thermoTriggerList = RecallThermoTriggerList();
                }
                else
                {
                    thermoTriggerList.Save();
                }

                if (options == null)
                {
                    options = RecallOptions();
                }
                else
                {
                    options.Save();
                }

                // Global variables are recalled when missing but not saved by Sync.
                if (globalVariables == null)
                {
                    globalVariables = RecallGlobalVariables();
                }
            }
            catch
            {
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if (transaction != null) transaction.Commit();
            }
        }

        private static void TerminateSubordinates()
        {
            // Only termination includes MatrixConfigurationManager; the reset and sync lists end
            // at MatrixPresetManager.
            Procedure[] ps = new Procedure[]
            {
                ConfigurationManager.TerminateSubordinates,
                AnalysisSuiteManager.Terminate,
                ApplicationTestManager.Terminate,
                OnhandSetupManager.Terminate,
                TestResultManager.Terminate,
                MatrixPresetManager.Terminate,
                MatrixConfigurationManager.Terminate,
            };

            InvokeAndThrowIfAny(ps);
        }

        private static void ResetSubordinates()
        {
            Procedure[] ps = new Procedure[]
            {
                ConfigurationManager.ResetSubordinates,
                AnalysisSuiteManager.Reset,
                ApplicationTestManager.Reset,
                OnhandSetupManager.Reset,
                TestResultManager.Reset,
                MatrixPresetManager.Reset,
            };

            InvokeAndThrowIfAny(ps);
        }

        private static void SyncSubordinates()
        {
            Procedure[] ps = new Procedure[]
            {
                ConfigurationManager.SyncSubordinates,
                AnalysisSuiteManager.Sync,
                ApplicationTestManager.Sync,
                OnhandSetupManager.Sync,
                TestResultManager.Sync,
                MatrixPresetManager.Sync,
            };

            InvokeAndThrowIfAny(ps);
        }

        /// <summary>
        /// Runs every procedure even after one fails, so each subordinate gets its call, then
        /// rethrows the first exception caught and drops later ones. Example: if the second and
        /// fifth of seven throw, all seven run and the second's exception surfaces.
        /// </summary>
        private static void InvokeAndThrowIfAny(Procedure[] procedures)
        {
            Exception error = null;

            for (int i = 0; i < procedures.Length; i++)
            {
                try
                {
                    procedures[i]();
                }
                catch (Exception e)
                {
                    error = error == null ? e : error;
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Each preparation step logs and swallows its own failure, so the bench is still
        /// constructed; the setup context is switched to the global one just before construction.
        /// </summary>
        private static TestBench CreateTestBench()
        {
            SuppressAutoCalibration();

            RestoreSubordinateConfigurations();

            RestorePrivateMatrixProfile();

            ClearSmuZeroCancel();

            SpaConfiguration config = ConfigurationManager.Configuration;

            TestSetupContext.SwitchSetupContext(GlobalContext.Context);
            // Any missing module is recalled and stored in its static field while the arguments
            // are evaluated, so the bench and the manager share the same instances.
            return new TestBench(config,
                                 iterationFramework != null ? iterationFramework : (iterationFramework = RecallIterationFramework()),
                                 analysisControl != null ? analysisControl : (analysisControl = RecallAnalysisSuiteControl()),
                                 thermoTriggerList != null ? thermoTriggerList : (thermoTriggerList = RecallThermoTriggerList()),
                                 options != null ? options : (options = RecallOptions()),
                                 globalVariables != null ? globalVariables : (globalVariables = RecallGlobalVariables()));
        }

        /// <summary>
        /// Suspends calibration automation, then waits while a calibration is still running,
        /// rechecking at least once a second via the StateChanged handle.
        /// </summary>
        private static void SuppressAutoCalibration()
        {
            try
            {
                ICalibration calibration = ConfigurationManager.Configuration.GetCalibration();
                TimeSpan timeout = TimeSpan.FromSeconds(1);
                calibration.Automation.Suspend();
                while (calibration.Calibrating)
                {
                    calibration.StateChanged.WaitOne(timeout, false);
                }
            }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        private static void RestoreSubordinateConfigurations()
        {
            try
            {
                ConfigurationManager.RestoreSubordinates();
            }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        /// <summary>
        /// Loads the default stored instance; a missing module falls back to a new one without
        /// logging, other failures are logged first. The other Recall methods follow this pattern.
        /// </summary>
        private static IterationFramework RecallIterationFramework()
        {
            try
            {
                return (IterationFramework)FunctionModule.CreateDefaultModuleInstance(typeof(IterationFramework));
            }
            catch (ModuleNotFoundException) { /* nothing to do */ }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }

            return new IterationFramework();
        }

        private static AnalysisSuiteControl RecallAnalysisSuiteControl()
        {
            try
            {
                return (AnalysisSuiteControl)FunctionModule.CreateDefaultModuleInstance(typeof(AnalysisSuiteControl));
            }
            catch (ModuleNotFoundException) { /* nothing to do */ }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }

            return new AnalysisSuiteControl();
        }

        private static ThermoTriggerList RecallThermoTriggerList()
        {
            try
            {
                return (ThermoTriggerList)FunctionModule.CreateDefaultModuleInstance(typeof(ThermoTriggerList));
            }
            catch (ModuleNotFoundException) { /* nothing to do */ }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }

            return new ThermoTriggerList();
        }

        private static Options RecallOptions()
        {
            try
            {
                return (Options)FunctionModule.CreateDefaultModuleInstance(typeof(Options));
            }
            catch (ModuleNotFoundException) { /* nothing to do */ }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }

            return new Options();
        }

        private static GlobalVariableSetup RecallGlobalVariables()
        {
            try
            {
                GlobalVariableSetup setup = (GlobalVariableSetup)FunctionModule.CreateDefaultModuleInstance(typeof(GlobalVariableSetup));
                // The global variable provider is updated only for a loaded instance; the fallback
                // is returned as constructed.
                setup.UpdateGlobalVariableProvider();
                return setup;
            }
            catch (ModuleNotFoundException) { /* nothing to do */ }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }

            return new GlobalVariableSetup();
        }

        private static void RestorePrivateMatrixProfile()
        {
            try
            {
                MatrixConfigurationManager.Restore();
            }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        private static void ClearSmuZeroCancel()
        {
            try
            {
                ConfigurationManager.Configuration.GetSmuZeroCancel().Clear();
            }
            catch (NlsException e)
            {
                Log(e);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        /// <summary>
        /// A separate overload so an NlsException writes its NLS message and stack trace as one
        /// record, while other exceptions write two records; the writer is closed even when writing
        /// throws.
        /// </summary>
        private static void Log(NlsException e)
        {
            ILogWriter writer = (new LoggingServiceProvider()).CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(e.NlsMessage, e.StackTrace));
            }
            finally
            {
                writer.Close();
            }
        }

        private static void Log(Exception e)
        {
            ILogWriter writer = (new LoggingServiceProvider()).CreateLogWriter();
            try
            {
                writer.Write(new LogRecord(e.Message));
                writer.Write(new LogRecord(e.StackTrace));
            }
            finally
            {
                writer.Close();
            }
        }
    }
}
