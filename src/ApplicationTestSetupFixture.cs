using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Ag = Agilent.B1500.Test.Methods;
using At = Agilent.B1500.Test.Methods.ApplicationTest;
using Atsif = Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Asif = Agilent.B1500.Analysis.Methods.ServiceInterface;
using Af = Agilent.B1500.Analysis.Methods;
using ApAg = Agilent.B1500.Test.Products;
using BaS = Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agb1502s = Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Dm2 = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Dm3 = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Dm4 = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using Dm = Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Ff = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Hw = Agilent.B1500.GpibInterface;
using Lb = Agilent.B1500.Logging;
using Lib = Agilent.B1500.Library;
using Libsif = Agilent.B1500.Library.ServiceInterface;
using M1502s = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Scsif = Agilent.B1500.Scripting.ServiceInterface;
using Sms = Agilent.B1500.Scripting.Program;
using Smif = Agilent.B1500.Scripting.Program.ServiceInterface;
using Tsif = Agilent.B1500.Test.Bench.ServiceInterface;


namespace Agilent.B1500.Test.Bench
{
    /// <summary>
    /// An implementation of the fixtures for application tests.
    /// It constructs an application-test fixture based on an analysis suite,
    /// a setup context, and a underlying test processor resource.
    /// </summary>
    public class ApplicationTestSetupFixture : TestSetupFixture,
        Tsif.IApplicationTestSetupFixture, IDisposable
    {
        /// <summary>
        /// Setup context of the attached test processor, fixed at construction and cleared only by
        /// Dispose; GetResources reads it on every call, so the resource query must not outlive it.
        /// </summary>
        private Dm.ISetupContext context;
        /// <summary>
        /// Guards the working setup and its event wiring. Every path that swaps or clears setup
        /// takes this mutex first, so DataReady and DataSealed are never wired to two setups at
        /// once.
        /// </summary>
        private Mutex setupMutex;
        private At.ApplicationTestSetup setup;
        private Af.AnalysisSuiteSelector analysisSelector;
        private At.ApplicationTestDefinition definition;
        private Mutex catalogMutex;
        /// <summary>
        /// Signals the background prefetch thread that a new setup is ready. Being an
        /// AutoResetEvent, several Set calls made before the thread wakes collapse into a single
        /// prefetch.
        /// </summary>
        private AutoResetEvent prefetchAsserter;
        private Thread prefetcher;
        private volatile bool disposed;

        /// <summary>
        /// Named mutexes are shared by every instance in this process and by other processes that
        /// open the same names. They serialize application-test runs and automatic export across
        /// the whole machine.
        /// </summary>
        private static Mutex applicationTestFinished = new Mutex( false, "applicationTestFinished" );
        private static Mutex autoExportFinished = new Mutex( false, "autoExportFinished" );

        /// <summary>
        /// Constructs an application-test fixture with default service objects.
        /// </summary>
        public ApplicationTestSetupFixture()
            : this( new NullTestInfo(),
            new Agilent.B1500.Analysis.Methods.AnalysisSuiteControl(), new NullThermometer(),
            new Options() )
        {
        }

        /// <summary>
        /// Constructs an application-test fixture on the global setup context.
        /// </summary>
        /// <param name="info">
        /// A general test-info provider.
        /// </param>
        /// <param name="analysisControl">
        /// An application controller based on a pre-determined analysis suite.
        /// </param>
        /// <param name="thermometer">
        /// A thermometer object retrieving chuck and measured temperatures.
        /// </param>
        /// <param name="options">
        /// An options provider.
        /// </param>
        public ApplicationTestSetupFixture( ITestInfo info,
            Af.AnalysisSuiteControl analysisControl, Tsif.IThermometer thermometer,
            Tsif.IOptions options )
            : this( info, Dm.GlobalContext.Context, analysisControl, thermometer, options )
        {
        }

        /// <summary>
        /// Constructs an application-test fixture that underlies given service objects.
        /// </summary>
        /// <param name="info">
        /// A general test-info provider.
        /// </param>
        /// <param name="context">
        /// A setup context of the attached test processor,
        /// i.e., <b>B1500</b> or <b>E5270</b>.
        /// </param>
        /// <param name="analysisControl">
        /// An application controller based on a pre-determined analysis suite.
        /// </param>
        /// <param name="thermometer">
        /// A thermometer object retrieving chuck and measured temperatures.
        /// </param>
        /// <param name="options">
        /// An options provider.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// The context argument is <b>null</b>.
        /// </exception>
        public ApplicationTestSetupFixture( ITestInfo info, Dm.ISetupContext context,
            Af.AnalysisSuiteControl analysisControl, Tsif.IThermometer thermometer,
            Tsif.IOptions options )
            : base( info, analysisControl, thermometer, options )
        {
            // Checked before any shared state is touched, so a null context leaves the manager and
            // the external context queries unchanged.
            Throw.ForNull( context );
            // Resets and resyncs the process-wide application-test manager. Building a second
            // fixture therefore also resets the catalog state the first one was using.
            At.ApplicationTestManager.Reset();
            At.ApplicationTestManager.Sync();

            this.context = context;
            setupMutex = new Mutex();
            setup = null;
            analysisSelector = null;
            definition = null;
            catalogMutex = new Mutex();

            // Registers callbacks on this instance with the static external context. They stay in
            // place until Dispose clears them, so only the most recently built fixture answers
            // these queries.
            At.ExternalContext.SetResourceQuery( GetResources );
            At.ExternalContext.SetScriptAddonQuery( CreateAddonPool );

            // Created unsignaled so the prefetch thread waits until the first SetUp.
            prefetchAsserter = new AutoResetEvent( false );
            // The thread loops until Dispose, which ends it and then closes prefetchAsserter.
            Thread t = new Thread( new ThreadStart( prefetchProcedure ) );
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();
            prefetcher = t;
        }

        /// <summary>
        /// Disposes any exclusive resources allocated.
        /// </summary>
        /// <remarks>
        /// It disposes the mutex object for preventing race conditions.
        /// </remarks>
        public void Dispose()
        {
            // A second call returns at once; without this check it would call Close on mutexes
            // that are already null.
            if ( disposed ) return;

            setupMutex.Close();
            catalogMutex.Close();

            // Cleared so the static external context no longer calls back into this disposed
            // instance.
            At.ExternalContext.SetResourceQuery( null );
            At.ExternalContext.SetScriptAddonQuery( null );

            context = null;
            setupMutex = null;
            setup = null;
            analysisSelector = null;
            definition = null;
            catalogMutex = null;

            disposed = true;
            // Wakes the prefetch thread so that it sees disposed and ends.
            prefetchAsserter.Set();
            prefetcher.Join();
            prefetchAsserter.Close();
        }

        /// <summary>
        /// Gets the catalog of application tests usable on the working setup fixture.
        /// </summary>
        Atsif.IApplicationTestCatalog Tsif.IApplicationTestSetupFixture.Catalog
        {
            // Explicit interface implementation; it returns the same process-wide catalog as the
            // public property.
            get { return Catalog; }
        }
        /// <summary>
        /// Gets the catalog of application tests.
        /// </summary>
        public At.ApplicationTestCatalog Catalog
        {
            // The catalog belongs to the manager rather than to this fixture, so every fixture
            // shares one instance.
            get { return At.ApplicationTestManager.Catalog; }
        }

        /// <summary>
        /// Gets the working application-test setup.
        /// </summary>
        Atsif.IApplicationTestSetup Tsif.IApplicationTestSetupFixture.Setup
        {
            get { return Setup; }
        }
        /// <summary>
        /// Gets the working application-test setup.
        /// </summary>
        public At.ApplicationTestSetup Setup
        {
            // Read without setupMutex, so a caller can see null, or a setup that another thread is
            // about to replace.
            get { return setup; }
        }

        /// <summary>
        /// Sets the best target model determined by an application test.
        /// </summary>
        /// <param name="model">
        /// A specific target model.
        /// </param>
        public void SetPrimaryTargetModel( string model )
        {
            At.ApplicationTestManager.Catalog.SetPrimaryTargetModel( model );
        }

        /// <summary>
        /// Sets up a new application-test setup based on a specific test-setup object.
        /// </summary>
        /// <param name="setup">The new setup.</param>
        /// <returns><b>true</b> if the setup parameter is accepted and a setup-up fixture is built,
        /// otherwise <b>false</b>.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The setup parameter is null.
        /// </exception>
        /// <seealso cref="SetUp(Test.Methods.TestSetup,AnalysisSuite)"/>
        public override bool SetUp( Ag.TestSetup setup )
        {
            // A setup of any other TestSetup type is rejected with false instead of an exception.
            if ( setup is At.ApplicationTestSetup )
            {
                SetUp( (At.ApplicationTestSetup)setup );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up a new application-test setup based on a specific test-setup object.
        /// </summary>
        /// <param name="setup">
        /// The new setup.
        /// </param>
        /// <param name="analysis">
        /// An analysis to be used for analyzing the acquired data.
        /// </param>
        /// <returns><b>true</b> if the setup parameter is accepted and a setup-up fixture is built,
        /// otherwise <b>false</b>.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The setup or analysis parameter is null.
        /// </exception>
        /// <seealso cref="SetUp(Test.Methods.TestSetup)"/>
        public override bool SetUp( Ag.TestSetup setup, Af.AnalysisSuite analysis )
        {
            // The analysis suite is passed through unchecked here; the typed overload rejects a
            // null one.
            if ( setup is At.ApplicationTestSetup )
            {
                SetUp( (At.ApplicationTestSetup)setup, analysis );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up registered application-test setup based on a specific test-setup descriptor.
        /// </summary>
        /// <param name="descriptor">The description of registered setup.</param>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        /// <seealso cref="SetUp(Test.Methods.ApplicationTest.ApplicationTestSetup)"/>
        public void SetUp( Atsif.IApplicationTestDescriptor descriptor )
        {
            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            try
            {
                // IndexOf is expected to return a negative value for an unknown descriptor, and
                // the catalog indexer then throws ArgumentOutOfRangeException, which is turned
                // into ArgumentException below.
                SetUp( catalog[ catalog.IndexOf( descriptor ) ].CreateSetup() );

                // The port map is applied after SetUp because it changes the parameters of the
                // setup just installed. Refabricate skips this step and keeps the ports as the new
                // setup creates them.
                At.ApplicationTestManager.PortMap.FixUp( setup.TestParameters, GetResources() );
            }
            catch ( ArgumentOutOfRangeException )
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Sets up a new application-test setup based on a specific test-setup object.
        /// </summary>
        /// <param name="setup">
        /// The new setup <b>t</b>.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The setup parameter is <b>null</b>.
        /// </exception>
        /// <seealso cref="SetUp(At.ApplicationTestSetup,Af.AnalysisSuite)"/>
        public void SetUp( At.ApplicationTestSetup setup )
        {
            // With no analysis given, a fresh suite is created each time, so results of the
            // previous setup are not carried over.
            SetUp( setup, Af.AnalysisSuiteManager.CreateAnalysisSuite() );
        }

        /// <summary>
        /// Sets up a new application-test setup based on a specific test-setup object.
        /// </summary>
        /// <param name="setup">
        /// The new setup <b>t</b>.
        /// </param>
        /// <param name="analysis">
        /// An analysis to be used for analyzing the acquired data.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Any argument is <b>null</b>.
        /// </exception>
        /// <seealso cref="SetUp(At.ApplicationTestSetup)"/>
        public void SetUp( At.ApplicationTestSetup setup, Af.AnalysisSuite analysis )
        {
            // Validated before the mutex is taken, so a bad call never holds the lock.
            Throw.ForNullArgs(  setup, analysis  );

            setupMutex.WaitOne();
            try
            {
                // Handlers are removed from the old setup so it stops feeding data after being
                // replaced. Each removal builds a new delegate, which matches the one added
                // because both point to the same method on the same instance.
                if ( this.setup != null )
                {
                    this.setup.DataReady -= new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );
                    this.setup.DataSealed -= new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );
                }

                this.setup = setup;
                this.setup.DataReady += new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );
                this.setup.DataSealed += new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );

                // The selector is named after the setup's profile, so analysis output is grouped
                // by program name.
                analysisSelector = new Af.AnalysisSuiteSelector( this.setup.Profile.Name, new Af.AnalysisSuiteSet( analysis ) );

                // Resetting the test-info counter ties the count to this setup.
                info.ResetCount();

                // Starts background prefetch of the new setup's procedure while setupMutex is
                // still held. The prefetch thread reads setup without the mutex, so it sees this
                // setup or a later one.
                prefetchAsserter.Set();
            }
            finally
            {
                setupMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Constructs an application-test setup to debug.
        /// </summary>
        /// <param name="definition">
        /// A test definition belonged to this fixture that has a debugging capability.
        /// </param>
        /// <remarks>
        /// Any previous application-test setup is overwritten.
        /// </remarks>
        /// <seealso cref="SetUpForDebugging(Atsif.IApplicationTestDefinition,bool)"/>
        public void SetUpForDebugging( Atsif.IApplicationTestDefinition definition )
        {
            // Recording is on by default, so sealed debug data is stored like a normal run.
            SetUpForDebugging( definition, true );
        }

        /// <summary>
        /// Constructs an application-test setup to debug.
        /// </summary>
        /// <param name="definition">
        /// The definition object belonged to this fixture.
        /// </param>
        /// <param name="recording">
        /// <b>true</b> to record many items of measured results into a current analysis suite,
        /// <b>false</b> to record nothing.
        /// </param>
        /// <remarks>
        /// Any previous application-test setup is overwritten.
        /// </remarks>
        /// <exception cref="System.ArgumentException">
        /// The definition parameter does not belong to this fixture.
        /// </exception>
        /// <seealso cref="SetUpForDebugging(At.ApplicationTestDefinition,bool)"/>
        public void SetUpForDebugging( Atsif.IApplicationTestDefinition definition, bool recording )
        {
            try
            {
                // A definition that is not an At.ApplicationTestDefinition fails the cast and is
                // reported as ArgumentException. A null definition passes the cast and reaches the
                // null check in the typed overload.
                SetUpForDebugging( (At.ApplicationTestDefinition)definition, recording );
            }
            catch ( InvalidCastException )
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Constructs an application-test setup to debug.
        /// </summary>
        /// <param name="definition">
        /// The definition object.
        /// </param>
        /// <param name="recording">
        /// <b>true</b> to record many items of measured results into a current analysis suite,
        /// <b>false</b> to record nothing.
        /// </param>
        /// <remarks>
        /// Any previous application-test setup is overwritten.
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">
        /// The definition parameter is null.
        /// </exception>
        public void SetUpForDebugging( At.ApplicationTestDefinition definition, bool recording )
        {
            // A null definition throws before the lock is taken.
            Throw.ForNull( definition );

            setupMutex.WaitOne();
            try
            {
                // Yields off data handling because these will be out of charge.
                if ( setup != null )
                {
                    setup.DataReady -= new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );
                    setup.DataSealed -= new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );
                }

                // Renews SetUp and the mode of AnanlysisSet at the same time.
                setup = At.ApplicationTestSetup.CreateForDebugging( definition );
                // DataReady is always wired; DataSealed only when recording, so a non-recording
                // debug session shows data but stores nothing.
                setup.DataReady += new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );

                if ( recording )
                    setup.DataSealed += new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );

                // Unlike SetUp, this starts from an empty suite set and copies the selection mode
                // from analysisControl.
                analysisSelector = new Af.AnalysisSuiteSelector( setup.Profile.Name, new Af.AnalysisSuiteSet() );
                analysisSelector.Mode = analysisControl.SelectionMode;

                // The setup is evaluated with a script context before its output is bound, so the
                // bound selector receives output from an evaluated setup.
                setup.Evaluate( CreateScriptContext() );
                setup.BindOutput( analysisSelector );

                info.ResetCount();

                // Unlike SetUp, this path does not signal the prefetch thread; it renews the run
                // linkage instead.
                RenewRunLinkage();
            }
            finally
            {
                setupMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Terminates the debugging session of any current application-test setup.
        /// </summary>
        public override void EndDebugging()
        {
            // Does nothing when no setup exists. It reads setup without the mutex, so it can race
            // with a concurrent SetUp.
            if ( setup != null )
                setup.EndDebugging();
        }


        /// <summary>
        /// Runs the working setup of application test to acquire data.
        /// </summary>
        /// <returns><b>true</b> if the working setup is granted defined,
        /// otherwise <b>false</b>.</returns>
        public override bool RunSetup()
        {
            bool ok = false;

            // Holds the machine-wide run mutex for the whole run, so two application tests never
            // run at the same moment.
            applicationTestFinished.WaitOne();
            try
            {
                ok = base.RunSetup();

                // Port assignments are learned only after a successful run, so a failed run never
                // pollutes the port map.
                if ( ok ) At.ApplicationTestManager.PortMap.Learn( setup.TestParameters );
            }
            finally
            {
                applicationTestFinished.ReleaseMutex();
            }
            
            // Waits for any automatic export that holds this mutex to finish, then releases it at
            // once. The mutex is used only as a barrier, so RunSetup returns after that export is
            // done.
            autoExportFinished.WaitOne();
            autoExportFinished.ReleaseMutex();

            return ok;
        }


        /// <summary>
        /// Refabricates the working setup fixture based on a specific application test setup.
        /// </summary>
        /// <param name="descriptor">
        /// A description of the setup that belongs to this fixture.
        /// </param>
        /// <remarks>
        /// If a working setup fixture is not yet constructed,
        /// the setup is built from the descriptor.
        /// </remarks>
        /// <exception cref="System.ArgumentException">
        /// The argument does not belong to this fixture.
        /// </exception>
        public void Refabricate( Atsif.IApplicationTestDescriptor descriptor )
        {
            // With no working setup this takes the full SetUp path, which also applies the port
            // map; replacing an existing setup does not.
            if ( setup == null )
            {
                SetUp( descriptor );
            }
            else
            {
                At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
                try
                {
                    SetUp( catalog[ catalog.IndexOf( descriptor ) ].CreateSetup() );
                }
                catch ( ArgumentOutOfRangeException )
                {
                    throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Deletes a stored definition registered as an application test.
        /// </summary>
        /// <param name="descriptor">A descriptor to be removed.</param>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public void DeleteDefinition( Atsif.IApplicationTestDescriptor descriptor )
        {
            // Lock order here is catalogMutex first, then setupMutex, as in DeleteSetupDefinition.
            catalogMutex.WaitOne();

            // The transaction is begun under catalogMutex, so catalog transactions of this fixture
            // never overlap.
            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                try
                {
                    setupMutex.WaitOne();
                    try
                    {
                        // Effects unloading the setup canvas.
                        if ( IsBoundToSetupDefinition( descriptor ) )
                        {
                            setup.DataReady -= new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );
                            setup.DataSealed -= new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );

                            setup = null;
                            analysisSelector = null;
                        }
                    }
                    finally
                    {
                        setupMutex.ReleaseMutex();
                    }

                    // Removed after setupMutex is released; catalogMutex still keeps other catalog
                    // writers out.
                    At.ApplicationTestManager.Catalog.Remove( descriptor );
                }
                catch ( Libsif.FunctionLibraryException )
                {
                    // Rolls back the deletion; any other catalogs are not changed.
                    transaction.Rollback();
                    transaction = null;
                    throw;
                }
            }
            finally
            {
                // Commit runs in finally, unless the failure path has rolled the transaction back.
                if ( transaction != null ) transaction.Commit();
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Deletes the working application-test setup.
        /// </summary>
        /// <seealso cref="DeleteDefinition(Atsif.IApplicationTestDescriptor)"/>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public void DeleteSetupDefinition()
        {
            // The setup is read under setupMutex so it cannot change between the null check and
            // the removal. catalogMutex is taken first, in the order DeleteDefinition and
            // ImportSetup take them, so the three cannot deadlock one another.
            catalogMutex.WaitOne();
            setupMutex.WaitOne();

            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                try
                {
                    // With no working setup there is nothing to delete; the finally block still
                    // commits an empty transaction and releases the mutexes.
                    if ( setup == null )
                        return;

                    // catalogMutex is already held from the start of this method.
                    {
                        At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
                        At.ApplicationTestProfile profile = setup.Profile.TestProfile;
                        // Looked up by profile name rather than by descriptor. If no entry has
                        // that name, only the working setup is dropped and the catalog stays as it
                        // is.
                        int index = catalog.IndexOf( profile.Name );
                        if ( index >= 0 )
                            catalog.Remove( catalog[ index ] );
                    }

                    // Unwired only after the catalog removal succeeds; if that removal throws a
                    // library error, the setup keeps running.
                    setup.DataReady -= new At.ApplicationTestSetup.DataEventHandler( DispatchDataReady );
                    setup.DataSealed -= new At.ApplicationTestSetup.DataEventHandler( StoreSealedData );

                    setup = null;
                    analysisSelector = null;
                }
                catch ( Libsif.FunctionLibraryException )
                {
                    // Rolls back the deletion; any other catalogs are not changed.
                    transaction.Rollback();
                    transaction = null;
                    throw;
                }
            }
            finally
            {
                if ( transaction != null ) transaction.Commit();
                setupMutex.ReleaseMutex();
                catalogMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Creates a new definition registered as an application test.
        /// </summary>
        /// <returns>A definition object.</returns>
        Atsif.IApplicationTestDefinition Tsif.IApplicationTestSetupFixture.CreateDefinition()
        {
            return CreateDefinition();
        }
        /// <summary>
        /// Creates a new definition registered as an application test.
        /// </summary>
        /// <returns>A definition object.</returns>
        public At.ApplicationTestDefinition CreateDefinition()
        {
            // Every new definition starts with this fixed name and description. Storing it
            // unchanged replaces any existing entry with the same name, because StoreDefinition
            // matches entries by profile name.
            At.ApplicationTestProfile profile = new At.ApplicationTestProfile( "Untitled", "Description of this test." );
            // The new definition is also kept in the definition field, and plugins are preset
            // before it is returned.
            return PresetPlugins( definition = new At.ApplicationTestDefinition( profile ) );
        }

        /// <summary>
        /// Creates a definition copied from a template of the working application test.
        /// </summary>
        /// <returns>A definition object, or null if none is working.</returns>
        Atsif.IApplicationTestDefinition Tsif.IApplicationTestSetupFixture.GetSetupDefinition()
        {
            return GetSetupDefinition();
        }
        /// <summary>
        /// Creates a definition copied from a template of the working application test.
        /// </summary>
        /// <returns>A definition object, or null if none is working.</returns>
        public At.ApplicationTestDefinition GetSetupDefinition()
        {
            // Null, not an exception, when nothing is set up.
            if ( setup == null )  return null;
            // Returns a definition taken from the working setup; edits are kept only if the
            // definition is stored again.
            return PresetPlugins( definition = setup.GetDefinition() );
        }


        /// <summary>
        /// Retrieves a fixed definition from a registered application test descriptor.
        /// </summary>
        /// <param name="descriptor">
        /// An application-test descriptor.
        /// </param>
        /// <returns>A definition object.</returns>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        Atsif.IApplicationTestDefinition Tsif.IApplicationTestSetupFixture.RecallDefinition( Atsif.IApplicationTestDescriptor descriptor )
        {
            return RecallDefinition( descriptor );
        }

        /// <summary>
        /// Retrieves a fixed definition from a registered application test descriptor.
        /// </summary>
        /// <param name="descriptor">
        /// An application-test descriptor.
        /// </param>
        /// <returns>A definition object.</returns>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        public At.ApplicationTestDefinition RecallDefinition( Atsif.IApplicationTestDescriptor descriptor )
        {
            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            try
            {
                // The recalled definition replaces the one last kept in the definition field.
                definition = catalog[ catalog.IndexOf( descriptor ) ].RecallDefinition();
                return PresetPlugins( definition );
            }
            catch ( ArgumentOutOfRangeException )
            {
                throw new ArgumentException();
            }
        }


        /// <summary>
        /// Gets the last write time of plugin source codes of a specific application-test definition.
        /// </summary>
        /// <param name="descriptor">
        /// An application-test descriptor.
        /// </param>
        /// <returns>The last write time, or 1/1/1601 GMT if all codes are not modified.</returns>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        DateTime Tsif.IApplicationTestSetupFixture.GetLastWriteTime( Atsif.IApplicationTestDescriptor descriptor )
        {
            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            try
            {
                // Only this lookup is guarded; the ArgumentException conversion relies on the
                // catalog indexer throwing ArgumentOutOfRangeException for a negative index.
                return catalog[ catalog.IndexOf( descriptor ) ].GetLastWriteTime();
            }
            catch ( ArgumentOutOfRangeException )
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Lists the file size of plugin source codes of a specific application-test definition.
        /// </summary>
        /// <param name="descriptor">
        /// An application-test descriptor.
        /// </param>
        /// <returns>
        /// A list of lengths in terms of bytes. All elements are negative-one if plugin codes
        /// does not exist.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        List<long> Tsif.IApplicationTestSetupFixture.GetFileSize( Atsif.IApplicationTestDescriptor descriptor )
        {
            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            try
            {
                // Recalling the definition also overwrites the definition field as a side effect.
                return ( definition = catalog[ catalog.IndexOf( descriptor ) ].RecallDefinition() ).GetFileSize();
            }
            catch ( ArgumentOutOfRangeException )
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Lists the file size of children source codes of a specific application-test definition.
        /// </summary>
        /// <param name="descriptor">
        /// An application-test descriptor.
        /// </param>
        /// <returns>
        /// A list of lengths in terms of bytes. All elements are negative-one if source codes
        /// does not exist.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The descriptor parameter does not belong to this fixture.
        /// </exception>
        List<long> Tsif.IApplicationTestSetupFixture.GetChildrenFileSize( Atsif.IApplicationTestDescriptor descriptor )
        {
            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            try
            {
                return ( definition = catalog[ catalog.IndexOf( descriptor ) ].RecallDefinition() ).GetChildrenFileSize();
            }
            catch ( ArgumentOutOfRangeException )
            {
                throw new ArgumentException();
            }
        }


        /// <summary>
        /// Stores a definition object as an application test.
        /// </summary>
        /// <param name="definition">A definition object.</param>
        /// <returns>A stored descriptor.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The argument is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The argument is not of the <b>ApplicationTestDefinition</b> type.
        /// </exception>
        Atsif.IApplicationTestDescriptor Tsif.IApplicationTestSetupFixture.StoreDefinition( Atsif.IApplicationTestDefinition definition )
        {
            // A definition of any other implementation fails the cast and is reported as
            // ArgumentException; null passes through to the null check in the typed overload.
            try { return StoreDefinition( (At.ApplicationTestDefinition)definition ); }
            catch ( InvalidCastException )
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Asserts that an application-test definition has a unique program name.
        /// </summary>
        /// <param name="definition">
        /// An initialized application-test definition.
        /// </param>
        public void AssertUniqueness( Atsif.IApplicationTestDefinition definition )
        {
            // Uniqueness is checked by the shared catalog, so it covers entries added by any
            // fixture.
            At.ApplicationTestManager.Catalog.AssertUniqueness( definition );
        }

        /// <summary>
        /// Stores a specific application-test definition.
        /// </summary>
        /// <param name="definition">
        /// An initialized application-test definition.
        /// </param>
        /// <returns>An application-test descriptor.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The argument is null.
        /// </exception>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public At.ApplicationTestProvider StoreDefinition( At.ApplicationTestDefinition definition )
        {
            Throw.ForNull( definition );

            catalogMutex.WaitOne();

            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
                // A new provider is created on every call, even when an existing entry is being
                // replaced.
                At.ApplicationTestProvider descriptor = new At.ApplicationTestProvider( definition );

                // Matched by program name: an existing name is replaced in place and keeps its
                // position, a new name is appended.
                int index = catalog.IndexOf( definition.Profile.Name );
                if ( index < 0 )
                    catalog.Add( descriptor );
                else
                    catalog.SwapAt( index, descriptor );

                return descriptor;
            }
            catch ( Libsif.FunctionLibraryException )
            {
                // Rolls back the storing; any other catalogs are not changed.
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if ( transaction != null ) transaction.Commit();
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Imports definition objects from a transporter.
        /// </summary>
        /// <param name="transporter">A package, in which application test descriptions are serialized.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The argument is null.
        /// </exception>
        /// <exception cref="Tsif.UnresolvedApplicationTestException">
        /// Program codes cannnot be found to execute.
        /// </exception>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public void ImportDefinitions( Transport.ServiceInterface.PackageTransporter transporter )
        {
            Throw.ForNull( transporter );

            catalogMutex.WaitOne();

            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                try
                {
                    // The package is decoded before the loop, so a malformed package fails before
                    // any catalog change.
                    Transport.TestDefinitionReadOnlyCollection coll = new Transport.TestDefinitionSetPackage( transporter ).TestDefinitions;

                    At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;

                    for ( int id = 0; id < coll.Count; id++ )
                    {
                        // A new import controller is set for each definition, bound to the catalog
                        // as it stands after the earlier additions.
                        At.ExternalContext.SetPluginImportController( new PluginController( catalog ) );

                        At.ApplicationTestDefinition definition = new At.ApplicationTestDefinition();

                        try
                        {
                            definition.Import( coll[ id ] );
                        }
                        catch ( Smif.UnknownProgramComponentImportedException x )
                        {
                            // Only unknown components with this prefix become
                            // UnresolvedApplicationTestException, carrying the test name. Others
                            // are rethrown with throw x, which resets their stack trace.
                            if ( x.KeywordPrefix == "Application Test" )
                            {
                                string keywordBody = Sms.ProgramComponentProvider.GetKeywordBody( x.Keyword );
                                throw new Tsif.UnresolvedApplicationTestException( coll[ id ].Name, keywordBody, x );
                            }
                            else throw x;
                        }

                        // Unlike UpdateDefinitions, importing never overwrites: a duplicate name
                        // is reported through AssertUniqueness. Definitions added earlier in the
                        // loop are kept unless that failure is a library error, which rolls back.
                        catalog.AssertUniqueness( definition );
                        catalog.Add( new At.ApplicationTestProvider( definition ) );
                    }
                }
                catch ( Libsif.FunctionLibraryException )
                {
                    // Rolls back the import; any other catalogs are not changed.
                    transaction.Rollback();
                    transaction = null;
                    throw;
                }
            }
            finally
            {
                if ( transaction != null ) transaction.Commit();
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Updates application-test definitions from a transporter.
        /// </summary>
        /// <param name="transporter">
        /// A package containing some serialized application-test objects.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The transporter argument is null.
        /// </exception>
        /// <exception cref="Tsif.UnresolvedApplicationTestException">
        /// Program codes cannnot be found to execute.
        /// </exception>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public void UpdateDefinitions( Transport.ServiceInterface.PackageTransporter transporter )
        {
            // An empty model list adds no target models.
            UpdateDefinitions( transporter, new string[ 0 ] );
        }

        /// <summary>
        /// Updates application-test definitions from a transporter.
        /// </summary>
        /// <param name="transporter">
        /// A package containing some serialized application-test objects.
        /// </param>
        /// <param name="targetModels">
        /// A list of model numbers added to the target models of the imported objects.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The transporter argument is null.
        /// </exception>
        /// <exception cref="Tsif.UnresolvedApplicationTestException">
        /// Program codes cannnot be found to execute.
        /// </exception>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        public void UpdateDefinitions( Transport.ServiceInterface.PackageTransporter transporter, string[] targetModels )
        {
            Throw.ForNull( transporter );

            catalogMutex.WaitOne();

            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                try
                {
                    Transport.TestDefinitionReadOnlyCollection coll = new Transport.TestDefinitionSetPackage( transporter ).TestDefinitions;

                    At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;

                    for ( int id = 0; id < coll.Count; id++ )
                    {
                        At.ExternalContext.SetPluginImportController( new PluginController( catalog ) );

                        // Constructs a vacant object and imports any serialized content to it.
                        At.ApplicationTestDefinition temp = new At.ApplicationTestDefinition();

                        try
                        {
                            temp.Import( coll[ id ] );
                            // Target models are added right after import, inside the same catch
                            // scope, so a failed import adds nothing.
                            temp.Profile.AddTargetModels( targetModels );
                        }
                        catch ( Smif.UnknownProgramComponentImportedException x )
                        {
                            if ( x.KeywordPrefix == "Application Test" )
                            {
                                string keywordBody = Sms.ProgramComponentProvider.GetKeywordBody( x.Keyword );
                                throw new Tsif.UnresolvedApplicationTestException( coll[ id ].Name, keywordBody, x );
                            }
                            else throw x;
                        }

                        At.ApplicationTestCategorySet categorySet = temp.Profile.Categories;
                        // Every category of an updated definition is disabled, whether it replaces
                        // an entry or is newly added.
                        for ( int cd = 0; cd < categorySet.Count; cd++ ) categorySet[ cd ].Enabled = false;

                        // Overwrites definition properties in terms of the same program name.
                        int index = catalog.IndexOf( temp.Profile.Name );
                        if ( index < 0 )
                            catalog.Add( new At.ApplicationTestProvider( temp ) );
                        else
                            catalog.SwapAt( index, new At.ApplicationTestProvider( temp ) );
                    }
                }
                catch ( Libsif.FunctionLibraryException )
                {
                    // Rolls back the update; any other catalogs are not changed.
                    transaction.Rollback();
                    transaction = null;
                    throw;
                }
            }
            finally
            {
                if ( transaction != null ) transaction.Commit();
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Exports a registered application test into a transporter.
        /// </summary>
        /// <param name="descriptor">An object that points a registered test.</param>
        /// <returns>A transporter including a definition serialized.</returns>
        /// <exception cref="ArgumentException">
        /// The argument does not belong to this functional fixture.
        /// </exception>
        public Transport.ServiceInterface.PackageTransporter ExportDefinition( Atsif.IApplicationTestDescriptor descriptor )
        {
            catalogMutex.WaitOne();
            try
            {
                At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
                int index = catalog.IndexOf( descriptor );
                // Unknown descriptors are rejected explicitly here, not through an indexer
                // exception.
                if ( index < 0 ) throw new ArgumentException();

                Transport.TestDefinitionSetPackage coll = new Transport.TestDefinitionSetPackage();
                // The definition is recalled from the catalog, so the stored version is exported,
                // not the working setup.
                catalog[ index ].RecallDefinition().Export( out Transport.TestDefinition item );
                coll.AddDefinition( item );
                return coll.CreateTransporter();
            }
            finally
            {
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Exports registered application tests into a transporter.
        /// </summary>
        /// <param name="targets">A list of objects that point some registered tests.</param>
        /// <returns>A transporter including definitions serialized.</returns>
        /// <exception cref="ArgumentException">
        /// At least one argument does not belong to this functional fixture.
        /// </exception>
        public Transport.ServiceInterface.PackageTransporter ExportDefinition( System.Collections.ArrayList targets )
        {
            catalogMutex.WaitOne();
            try
            {
                // Count is read once; the list is assumed not to change during the export. Each
                // element must be an IApplicationTestDescriptor, or the cast throws
                // InvalidCastException rather than ArgumentException.
                int expected = targets.Count;
                At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
                Transport.TestDefinitionSetPackage coll = new Transport.TestDefinitionSetPackage();

                for ( int hit = 0; hit < expected; hit++ )
                {
                    int index = catalog.IndexOf( (Atsif.IApplicationTestDescriptor)targets[ hit ] );
                    // One unknown target aborts the whole export; nothing partial is returned.
                    if ( index < 0 ) throw new ArgumentException();

                    catalog[ index ].RecallDefinition().Export( out Transport.TestDefinition item );
                    coll.AddDefinition( item );
                }
                return coll.CreateTransporter();
            }
            finally
            {
                catalogMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Exports the working setup into a transporter.
        /// </summary>
        /// <returns>A transporter including the working definition serialized.</returns>
        /// <exception cref="Tsif.NoWorkingTestSetupException">No setup is working.</exception>
        public Transport.ServiceInterface.PackageTransporter ExportSetupDefinition()
        {
            setupMutex.WaitOne();
            try
            {
                if ( setup == null )
                    throw new Tsif.NoWorkingTestSetupException();

                Transport.TestDefinitionSetPackage coll = new Transport.TestDefinitionSetPackage();

                // Exports the working setup's current definition, including changes that were
                // never stored in the catalog.
                setup.GetDefinition().Export( out Transport.TestDefinition item );
                coll.AddDefinition( item );
                return coll.CreateTransporter();
            }
            finally
            {
                setupMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Imports a test-setup object.
        /// It is only applicable to Application-Test objects.
        /// </summary>
        /// <param name="transporter">
        /// A package containing a serialized test-setup definition.
        /// </param>
        /// <returns><b>true</b> if succeeded, otherwise <b>false</b>.</returns>
        /// <exception cref="System.ArgumentException">
        /// The argument is null.
        /// </exception>
        /// <remarks>
        /// <para>
        /// It imports a test setup from a serialized transporter object which is previously
        /// created by exporting. If an application test operates, it may contain exactly
        /// one test setup in the transporter, otherwise well hundreds setups.
        /// </para>
        /// <para>
        /// After a new test setup is imported, previous any data will be discarded.
        /// Please save current, anyway, before importing.
        /// </para>
        /// </remarks>
        /// <exception cref="Libsif.FunctionLibraryException">
        /// A library error occurred.
        /// </exception>
        /// <seealso cref="SetUp(Test.Methods.ApplicationTest.ApplicationTestSetup)"/>
        public override bool ImportSetup( Transport.ServiceInterface.PackageTransporter transporter )
        {
            Throw.ForNull( transporter );

            // Takes catalogMutex, and SetUp then takes setupMutex. This is the same order as
            // DeleteDefinition.
            catalogMutex.WaitOne();

            Lib.ITransaction transaction = Lib.LibraryManager.BeginTransaction();
            try
            {
                At.ApplicationTestSetup cp = At.ApplicationTestManager.Catalog.ImportSetup(  new Transport.TestSetupPackage( transporter ).TestSetup  );
                // Returns false with the working setup untouched when the catalog produces no
                // setup; the transaction is still committed.
                if ( cp == null ) return false;
                SetUp( cp );
                return true;
            }
            catch ( Libsif.FunctionLibraryException )
            {
                // Rolls back the import; any other catalogs are not changed.
                transaction.Rollback();
                transaction = null;
                throw;
            }
            finally
            {
                if ( transaction != null ) transaction.Commit();
                catalogMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Queries a label table of resources contained in the working application-test setup.
        /// It is available even hasn't set up the next setup.
        /// </summary>
        /// <returns>
        /// A resource-to-label table, or the base table if there is no working setup.
        /// </returns>
        /// <seealso cref="Dm2.ResourceLabelTable"/>
        public override Dm2.ResourceLabelTable QueryResourceLabels()
        {
            // Reads setup without the mutex; with no setup it falls back to the base table.
            return setup == null ? base.QueryResourceLabels() : setup.CreateResourceLabels();
        }


        /// <summary>
        /// Gets a working test-setup object belonged to this fixture.
        /// </summary>
        /// <returns>The working object.</returns>
        /// <seealso cref="SetUp(Test.Methods.TestSetup)"/>
        /// <seealso cref="SetUp(Test.Methods.TestSetup,AnalysisSuite)"/>
        protected override Ag.TestSetup GetSetup()
        {
            return setup;
        }

        /// <summary>
        /// Gets a working analysis suite belonged to this fixture.
        /// </summary>
        /// <returns>The working object.</returns>
        /// <seealso cref="SetUp(Test.Methods.TestSetup)"/>
        /// <seealso cref="SetUp(Test.Methods.TestSetup,AnalysisSuite)"/>
        protected override Af.AnalysisSuite GetAnalysis()
        {
            // Null until a setup has been made, and again after the working setup is deleted.
            return analysisSelector == null ? null : analysisSelector.Selected;
        }

        /// <summary>
        /// Binds a specific analysis selector with test-setup object.
        /// It also sets the name space to be the program name of test definition.
        /// </summary>
        /// <param name="analysisSelector">
        /// A subject analysis-suite selector created outside.
        /// </param>
        /// <seealso cref="SetUp(Test.Methods.TestSetup)"/>
        /// <seealso cref="SetUp(Test.Methods.TestSetup,AnalysisSuite)"/>
        protected override void BindOutput( Af.AnalysisSuiteSelector analysisSelector )
        {
            this.analysisSelector = analysisSelector;
            // The name space is always the current setup's program name, so setup must already be
            // set when this is called.
            this.analysisSelector.NameSpace = setup.Profile.Name;

            setup.BindOutput( this.analysisSelector );
        }

        private Dm2.ResourceDescriptorSet GetResources()
        {
            // Combines the context's resources with the matrix input ports. Port descriptors
            // already in the set are skipped, so no duplicates are added; for example 4 context
            // resources and 3 ports with 1 overlap give 6.
            Dm2.ResourceDescriptorSet ret = context.GetResourceDescriptors();
            Dm2.ResourceDescriptorSet en = context.Matrix.Configuration.InputPorts.GetResourceDescriptors();
            for ( int hit = 0; hit < en.Count; hit++ )
            {
                Dm2.ResourceDescriptor des = en[ hit ];
                if ( ret.IndexOf( des ) < 0 ) ret.Add( des );
            }
            return ret;
        }

        private At.ApplicationTestDefinition PresetPlugins( At.ApplicationTestDefinition definition )
        {
            // Presets plugins using the shared catalog, the on-hand setups and the options, before
            // the definition is handed out.
            PluginController presetter = new PluginController( At.ApplicationTestManager.Catalog, ApAg.OnhandSetupManager.Onhands, options );
            presetter.PresetPlugins( definition.Procedure );
            return definition;
        }

        /// <summary>
        /// Evaluates whether a working application-test setup is fabricated based on
        /// a specific definition descriptor or not.
        /// </summary>
        /// <param name="descriptor">A definition descriptor.</param>
        /// <returns>
        /// Apparently <b>false</b> if none working setup exists,
        /// otherwise <b>true</b> or <b>false</b>.
        /// </returns>
        private bool IsBoundToSetupDefinition( Atsif.IApplicationTestDescriptor descriptor )
        {
            if ( setup == null )  return false;

            At.ApplicationTestCatalog catalog = At.ApplicationTestManager.Catalog;
            // Both positions must be found and equal. A working setup whose definition is not in
            // the catalog never matches, even if the descriptor is.
            int setupLevel = catalog.IndexOf( setup.Definition );
            return ( setupLevel >= 0  &&  setupLevel == catalog.IndexOf( descriptor ) );
        }

        private void prefetchProcedure()
        {
            while ( !disposed )
            {
                // Blocks until SetUp signals. It reads setup without setupMutex, so it may
                // prefetch a setup that was replaced, or skip one that was just cleared.
                prefetchAsserter.WaitOne();
                if ( setup != null ) setup.PrefetchProcedure();
            }
        }
    }
}
