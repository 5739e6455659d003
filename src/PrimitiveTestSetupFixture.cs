using System;
using Agilent.B1500.Library;
using Agilent.B1500.DataModels;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Nls;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using TestSetup = Agilent.B1500.Test.Methods.TestSetup;
using sip = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using sibp = Agilent.B1500.Test.Bench.ServiceInterface;

namespace Agilent.B1500.Test.Bench
{
    /**
     * @htmlonly
     * <hr>
     * @endhtmlonly
     * Test setup fixture that uses a primitive test setup which is used only at the scripting level.
     */
    public class PrimitiveTestSetupFixture : TestSetupFixture, sibp.IPrimitiveTestSetupFixture, IDisposable
    {
        private PrimitiveTestCatalog catalog;
        private ISetupContext context;
        /// <summary>
        /// Serializes SetUp calls so that event rewiring and analysis selector replacement are
        /// never interleaved between threads.
        /// </summary>
        private System.Threading.Mutex setupMutex;

        private PrimitiveTestSetup setup;
        private AnalysisSuiteSelector analysisSelector;

        /**
         * @brief Constructs a new fixture.
         */
        public PrimitiveTestSetupFixture()
            : this(new NullTestInfo(), new AnalysisSuiteControl(), new NullThermometer(), new Options())
        {
        }

        /**
         * @brief Constructs a new fixture.<br>
         * Object(s) derived from ISetupContext that is ready for use in GlobalContext.Context will be used.
         * @param info The object that holds the information of tests.
         * @param analysisControl The object that controls analyzing options set by user.
         * @param thermometer The object that measures system temperature.
         * @param options The object that keeps setup information other than primitive test setup.
         */
        public PrimitiveTestSetupFixture(ITestInfo info, AnalysisSuiteControl analysisControl, sibp.IThermometer thermometer, sibp.IOptions options)
            : this(info, GlobalContext.Context, analysisControl, thermometer, options)
        {
        }

        /**
         * @brief Constructs a new fixture.
         * @param info The object that holds the information of tests.
         * @param context The object that controls setting to instrument.
         * @param analysisControl The object that controls analyzing options set by user.
         * @param thermometer The object that measures system temperature.
         * @param options The object that keeps setup information other than primitive test setup.
         */
        public PrimitiveTestSetupFixture(ITestInfo info, ISetupContext context, AnalysisSuiteControl analysisControl, sibp.IThermometer thermometer, sibp.IOptions options)
            : base(info, analysisControl, thermometer, options)
        {
            // Checked before the catalog is built, so a null context fails before the importer's
            // shared catalog is replaced.
            Throw.ForNull(context);
            this.catalog = TestSetupContext.CreatePrimitiveTestCatalog();
            // The importer holds the catalog globally; Dispose clears it, so only one live fixture
            // should own it at a time.
            TestSetupImporter.SetPrimitiveTestCatalog(this.catalog);
            this.context = context;
            this.setupMutex = new System.Threading.Mutex();
            this.setup = null;
            this.analysisSelector = null;
        }

        //  Dispose
        /**
         * @brief Disposes fixture.
         */
        public void Dispose()
        {
            // The global catalog is cleared before the mutex closes; the fixture must not be used
            // after Dispose because setupMutex becomes null.
            TestSetupImporter.SetPrimitiveTestCatalog(null);
            setupMutex.Close();
            catalog = null;
            context = null;
            setupMutex = null;
        }

        //  Catalog
        //  IPrimitiveTestSetupFixture
        sip.IPrimitiveTestCatalog sibp.IPrimitiveTestSetupFixture.Catalog {
            get
            {
                return (sip.IPrimitiveTestCatalog)this.Catalog;
            }
        }
        /**
         * @brief Gets a catalog of primitive test elements.
         */
        public PrimitiveTestCatalog Catalog
        {
            get
            {
                return this.catalog;
            }
        }

        //  Setup
        //  IPrimitiveTestSetupFixture
        sip.IPrimitiveTestSetup sibp.IPrimitiveTestSetupFixture.Setup
        {
            get
            {
                return (sip.IPrimitiveTestSetup)this.Setup;
            }
        }
        /**
         * @brief Gets the primitive test setup if SetupWithPrimitive has been called.
         */
        public PrimitiveTestSetup Setup
        {
            get
            {
                return this.setup;
            }
        }

        //  Override
        /**
         * @brief Sets up this fixture by using object derived from TestSetup.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.SetUp(Agilent.B1500.Test.Methods.TestSetup)
         * @param setup An object derived from TestSetup.
         * @retval true setup is enabled.
         * @retval false setup is not enabled.
         */
        public override bool SetUp(TestSetup setup)
        {
            // Setup types that are not primitive setups are left to other fixtures, reported by
            // returning false.
            if (setup is PrimitiveTestSetup)
            {
                this.SetUp((PrimitiveTestSetup)setup);
                return true;
            }
            return false;
        }

        //  Override
        /**
         * @brief Sets up this fixture by using object derived from TestSetup and analysis suite.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.SetUp(Agilent.B1500.Test.Methods.TestSetup,Agilent.B1500.Analysis.Methods.AnalysisSuite)
         * @param setup An object derived from TestSetup.
         * @param analysis An analysis suite.
         * @return setup is enabled or not.
         */
        public override bool SetUp(TestSetup setup, AnalysisSuite analysis)
        {
            if (setup is PrimitiveTestSetup)
            {
                this.SetUp((PrimitiveTestSetup)setup, analysis);
                return true;
            }
            return false;
        }

        /**
         * @brief Sets up this fixture by using type information with primitive test element configuration.
         * @param descriptor A descriptor object for the type information to be used.
         */
        public void SetUp(sip.IPrimitiveTestDescriptor descriptor)
        {
            try
            {
                // A descriptor missing from the catalog makes IndexOf yield an index the indexer
                // rejects; that error is turned into ArgumentException.
                SetUp(catalog[catalog.IndexOf(descriptor)].CreateSetup());
            }
            catch (IndexOutOfRangeException)
            {
                throw new ArgumentException();
            }
        }

        /**
         * @brief Sets up this fixture by using primitive test element configuration.<br>
         * A new analysis suite is created to generate result dataset in profiles are specified.
         * @param setup A setup of primitive test element configuration.
         */
        public void SetUp(PrimitiveTestSetup setup)
        {
            // Every call creates a fresh analysis suite, so an earlier suite is not reused.
            SetUp(setup, AnalysisSuiteManager.CreateAnalysisSuite());
        }

        /**
         * @brief Sets up this fixture by using primitive test element configuration.
         * @param setup A setup of primitive test element configuration.
         * @param analysis Analysis suite to generate result dataset in profiles are specified.
         */
        public void SetUp(PrimitiveTestSetup setup, AnalysisSuite analysis)
        {
            // Both arguments are checked before the mutex is taken, so a null argument never
            // leaves the lock held.
            Throw.ForNullArgs(setup, analysis);

            setupMutex.WaitOne();
            try
            {
                // The previous setup's handlers are removed first; otherwise its events would
                // still reach this fixture after replacement.
                if (this.setup != null)
                {
                    this.setup.DataReady -= this.DispatchDataReady;
                    this.setup.DataSealed -= this.StoreSealedData;
                }
                (this.setup = setup).Preset();
                //  It is not a good idea to use "this.Thermometer" which can be replaced during instrument connection.
                this.setup.SetExternalScriptContextQuery(this.CreateThermometerScriptContext);
                // Handlers are attached only after Preset runs, so data events raised during
                // Preset are not dispatched.
                this.setup.DataReady += this.DispatchDataReady;
                this.setup.DataSealed += this.StoreSealedData;

                // The selector is keyed by the new setup's profile name, and the test count
                // restarts for the new setup.
                analysisSelector = new AnalysisSuiteSelector(this.setup.Profile.Name, new AnalysisSuiteSet(analysis));
                info.ResetCount();
            }
            finally
            {
                // Released in finally, so an exception from Preset or a handler does not leave
                // later SetUp calls blocked.
                setupMutex.ReleaseMutex();
            }
        }

        //  Override
        /**
         * @brief Imports a configuration defined as out of fixture.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.ImportSetup(Agilent.B1500.Transport.ServiceInterface.PackageTransporter)
         * @param transporter The carrier of the configuration.
         * @retval true Import has been completed.
         * @retval false Import has been failed.
         */
        public override bool ImportSetup(PackageTransporter transporter)
        {
            Throw.ForNull(transporter);
            // The catalog returns null for a package it cannot turn into a primitive setup, and
            // that is reported as false.
            PrimitiveTestSetup setup = this.catalog.ImportSetup(new TestSetupPackage(transporter).TestSetup);
            if (setup == null)
                return false;
            this.SetUp(setup);
            return true;
        }

        /**
         * @brief Queries labelling table for resource.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.QueryResourceLabels
         */
        public override ResourceLabelTable QueryResourceLabels()
        {
            // Before any SetUp, the base class labels are used.
            if (this.setup != null)
                return this.setup.CreateResourceLabels();

            return base.QueryResourceLabels();
        }

        /**
         * @brief Gets a setup used in test.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.GetSetup
         */
        protected override TestSetup GetSetup()
        {
            return this.setup;
        }

        /**
         * @brief Gets the analysis suite of the profile which is most recently selected in test.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.GetAnalysis
         */
        protected override AnalysisSuite GetAnalysis()
        {
            // Null until SetUp or BindOutput has set a selector.
            if (this.analysisSelector == null)
                return null;
            return this.analysisSelector.Selected;
        }

        /**
         * @brief Binds dataset with analysis suite profile.
         * @par Overriding:
         * Agilent.B1500.Test.Bench.TestSetupFixture.BindOutput(Agilent.B1500.Analysis.Methods.AnalysisSuiteSelector)
         * @param analysisSelector An analysis suite selector.
         */
        protected override void BindOutput(AnalysisSuiteSelector analysisSelector)
        {
            this.analysisSelector = analysisSelector;
            // Requires a prior SetUp, since the selector namespace comes from the current setup's
            // profile name.
            this.analysisSelector.NameSpace = setup.Profile.Name;
            this.setup.BindOutput(this.analysisSelector);
        }
    }
}
