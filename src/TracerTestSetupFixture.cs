/*
 * Holds the current tracer test setup and the trace analysis it tracks, and exposes them to the
 * bench. A setup can arrive through SetUp, ImportSetup or a template file. Each one passes through
 * SwitchSetup under a lock, which moves the previous setup's emptied tracking onto the new one and
 * resets the info counter. Running waits for completion, and then it refreshes the analysis and
 * stores the sealed data even on failure. Templates are looked up in a model-specific folder, and
 * graphic traits are loaded from a shared singleton when first used and saved at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Library;
using Agilent.B1500.Nls;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using TestSetup = Agilent.B1500.Test.Methods.TestSetup;

namespace Agilent.B1500.Test.Bench
{
    public class TracerTestSetupFixture : TestSetupFixture, ITracerTestSetupFixture
    {
        /// <summary>
        /// This is the middle path segment, between TemplateDirectory and the SPA model name, in
        /// PredicateTemplateRoot.
        /// </summary>
        public const string SetupTemplateDirectory = "TracerTestSetup";

        /// <summary>
        /// Guards the setup replacement that SwitchSetup performs for all three entry points.
        /// </summary>
        readonly object sync;

        TracerTestCatalog    catalog;
        TracerTestSetup      setup;
        AnalysisSuite        analysis;
        /// <summary>
        /// Holds a null retriever when the template root could not be opened.
        /// </summary>
        ITracerTestSetupTemplateRetriever template;
        /// <summary>
        /// Stays null until a graphic traits call first recalls the singleton.
        /// </summary>
        SerializableTraits   traits;

        bool disposed = false;

        /// <summary>
        /// Uses null info and thermometer objects and default options.
        /// </summary>
        public TracerTestSetupFixture() : this(new NullTestInfo(), new NullThermometer(), new Options()) { }

        public TracerTestSetupFixture(ITestInfo info, IThermometer thermometer, IOptions options) : base(info, new AnalysisSuiteControl(), thermometer, options)
        {
            sync = new object();

            catalog       = TestSetupContext.CreateTracerTestCatalog();
            // The same catalog instance is registered with TestSetupImporter and later used by
            // ImportSetup and ApplyTemplate.
            TestSetupImporter.SetTracerTestCatalog(catalog);

            // A kind of Factory
            if (catalog.GetType() == typeof(AgE5270BTracerTestCatalog))
            {
                setup = new Agilent.B1500.Test.Methods.TracerTest.AgE5270B.IvTracerTestSetup(options.TracerTestOptions);
            }
            else if (catalog.GetType() == typeof(AgB2900ATracerTestCatalog))
            {
                setup = new Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestSetup(options.TracerTestOptions);
            }
            else
            {
                // The comparison uses exact types, so a subclass of either listed catalog also
                // falls through to the generic setup here.
                setup = new Agilent.B1500.Test.Methods.TracerTest.IvTracerTestSetup(options.TracerTestOptions);
            }

            // The initial analysis is whatever trace the new setup already tracks, and it is
            // replaced after each run.
            analysis      = setup.QueryTrackedTrace();
            template      = SecureTemplateRetriever();
            traits        = null;
        }

        /// <summary>
        /// Only sets the flag, and a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        public override bool SelfIterative
        {
            get { return true; }
        }

        #region ITracerTestSetupFixture Members

        bool ITracerTestSetupFixture.Executable
        {
            // Depends only on the configured SPA model, not on the current setup.
            get { return IsTargetModelSupported(); }
        }

        ITracerTestSetup ITracerTestSetupFixture.Setup
        {
            get { return setup; }
        }

        IList<KeyValuePair<string, IList<string>>> ITracerTestSetupFixture.QueryConfigurationMaps()
        {
            return QueryTemplateMaps();
        }

        bool ITracerTestSetupFixture.ApplyConfiguration(KeyValuePair<string, string> key)
        {
            return ApplyTemplate(key);
        }

        byte[] ITracerTestSetupFixture.RecallGraphicTraits()
        {
            if (traits == null) traits = SerializableTraits.RecallSingleton();

            return traits.GraphicTraits;
        }

        void ITracerTestSetupFixture.StoreGraphicTraits(byte[] traits)
        {
            // Loads the singleton if needed, so that storing before any recall does not overwrite
            // it with a fresh object.
            if (this.traits == null) this.traits = SerializableTraits.RecallSingleton();

            this.traits.GraphicTraits = traits;

            this.traits.Save();
        }

        #endregion

        /// <summary>
        /// A setup that is not a tracer setup returns false and leaves the current one in place.
        /// </summary>
        public override bool SetUp(TestSetup x)
        {
            var setup = x as TracerTestSetup;

            return setup != null && SetUp(setup);
        }

        /// <summary>
        /// The analysis argument is ignored, because the fixture takes its analysis from the setup
        /// after each run.
        /// </summary>
        public override bool SetUp(TestSetup setup, AnalysisSuite analysis)
        {
            return SetUp(setup);
        }

        public bool SetUp(TracerTestSetup setup)
        {
            Throw.ForNull(setup);

            lock (sync)
            {
                SwitchSetup(setup);
            }

            return true;
        }

        public override bool RunSetup()
        {
            return WaitForCompletion();
        }

        public override bool ImportSetup(PackageTransporter transporter)
        {
            Throw.ForNull(transporter);

            // A null import returns false with no switch and no counter reset.
            var setup = catalog.ImportSetup(new TestSetupPackage(transporter).TestSetup);

            if (setup == null) return false;

            lock (sync)
            {
                SwitchSetup(setup);
            }

            return true;
        }

        protected override TestSetup GetSetup()
        {
            return setup;
        }

        protected override AnalysisSuite GetAnalysis()
        {
            return analysis;
        }

        protected override void BindOutput(AnalysisSuiteSelector analysisSelector) { }

        void SwitchSetup(TracerTestSetup setup)
        {
            // Suppose the current setup A has tracking T and B arrives. T's tracker is emptied and
            // given to B.SetTracking, and the value it returns becomes the new setup. Null is
            // passed when there is no current setup.
            this.setup = setup.SetTracking(this.setup == null ? null : EmptyTracker(this.setup.GetTracking()));

            // The counter restarts each time the setup is switched.
            info.ResetCount();
        }

        bool WaitForCompletion()
        {
            if (setup == null) return false;

            try
            {
                return setup.WaitForCompletion();
            }
            finally
            {
                // Because this sits in finally, it runs even if waiting throws. The analysis field
                // is reassigned before the data is stored, so GetAnalysis returns the trace of the
                // latest run.
                this.StoreSealedData(setup, new TestSetup.DataEventArgs(setup, analysis = setup.QueryTrackedTrace()));
            }
        }

        IList<KeyValuePair<string, IList<string>>> QueryTemplateMaps()
        {
            return template.Maps;
        }

        /// <summary>
        /// Returns false for file or import errors and leaves the current setup unchanged when they
        /// happen before SwitchSetup, while NLS exceptions are rethrown to the caller.
        /// </summary>
        bool ApplyTemplate(KeyValuePair<string, string> key)
        {
            try
            {
                var setupFile = template.GetFileInfo(key);
            
                using (Stream stream = setupFile.OpenRead())
                {
                    TracerTestSetup setup = catalog.ImportSetup(new TestSetupPackage(new PackageTransporter(stream)).TestSetup);

                    lock (sync)
                    {
                        SwitchSetup(setup);
                    }
                }
            }
            catch (NlsException)         { throw;        }
            // Makes template retrieving robust for file or directory operation errors
            catch (Exception ex)         { Trace.WriteLine(ex); return false; }

            return true;
        }

        /// <summary>
        /// Clears the tracker in place and returns the same tracking object.
        /// </summary>
        static TraceTracking EmptyTracker(TraceTracking tracking)
        {
            tracking.Tracker.RemoveAll();
            return tracking;
        }

        static ITracerTestSetupTemplateRetriever SecureTemplateRetriever()
        {
            try
            {
                // Only files with the .xts extension are treated as templates.
                return new TracerTestSetupTemplateRetriever(PredicateTemplateRoot(), ".xts");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // Makes template retrieving robust for file or directory operation errors
                return new NullTracerTestSetupTemplateRetriever();
            }
        }

        static string PredicateTemplateRoot()
        {
            // For model M the relative path is TemplateDirectory/TracerTestSetup/M. The user base
            // is checked first, then the common base, then the parent of the application base
            // directory. The last candidate is returned even if it does not exist.
            string rel = Path.Combine(TemplateDirectory,
                                      Path.Combine(SetupTemplateDirectory, QuerySpaModelName()));

            // standard operational user dir
            string full = Path.Combine(ConfigurationDirectory.GetUserConfigDirectoryBase(), rel);
            if (!Directory.Exists(full))
            {
                // standard operational common dir
                full = Path.Combine(ConfigurationDirectory.GetCommonConfigDirectoryBase(), rel);
            }
            if (!Directory.Exists(full))
            {
                // upper dir of this assembly
                full = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."), rel);
            }

            return full;
        }

        static string QuerySpaModelName()
        {
            return ConfigurationManager.Configuration.QuerySpaModelName();
        }

        static bool IsTargetModelSupported()
        {
            // For example, A1505 returns true while A1501 or any unlisted model returns false.
            // None also counts as supported.
            switch(ConfigurationManager.Configuration.QuerySpaModel())
            {
            case SpaModel.None:
            case SpaModel.A1500:
            case SpaModel.A1505:
            case SpaModel.A1500A:
            case SpaModel.A1510A:
            case SpaModel.A1511A:
            case SpaModel.A1520A:
            case SpaModel.A1530A:
            case SpaModel.A1535A:
            case SpaModel.A1525A:
            case SpaModel.A1540A:
            case SpaModel.A1545A:
                return true;
            case SpaModel.A1501:
            case SpaModel.A1501A:
            case SpaModel.A1502A:
            default:
                return false;
            }
        }
    }
}
