/*
 * Interfaces for the fixtures a test view can run: a common base and four specializations, for
 * application, primitive, tracer and preset tests. The base exposes the current setup and analysis
 * suite and moves setups in and out as PackageTransporter packages. Three specializations narrow
 * Setup with new to their own setup type; each specialization adds its own way to pick a setup: a
 * catalog descriptor, a debugging definition, a configuration template or an on-hand key. The
 * application fixture also manages stored definitions: create, recall, store, delete, import,
 * update and export. The example program sets a fixture up from its catalog's first descriptor
 * before making it the working fixture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    public interface ITestSetupFixture
    {
        ITestSetup Setup { get; }
        IAnalysisSuite Analysis { get; }
        bool SelfIterative { get; }

        bool ImportSetup(PackageTransporter transporter);
        PackageTransporter ExportSetup();
        ResourceLabelTable QueryResourceLabels();
        void ClearLastResult();
    }

    public interface IApplicationTestSetupFixture : ITestSetupFixture
    {
        IApplicationTestCatalog Catalog { get; }
        /// <summary>
        /// Calls through an ITestSetupFixture reference reach the base Setup, and calls through
        /// this interface reach the application-typed one, so an implementation must supply both.
        /// </summary>
        new IApplicationTestSetup Setup { get; }

        void SetUp(IApplicationTestDescriptor descriptor);
        void Refabricate(IApplicationTestDescriptor descriptor);
        void SetUpForDebugging(IApplicationTestDefinition definition);
        /// <summary>
        /// Same as the one-argument overload, plus a flag telling whether the debug run is
        /// recorded.
        /// </summary>
        void SetUpForDebugging(IApplicationTestDefinition definition, bool recording);

        IApplicationTestDefinition CreateDefinition();
        IApplicationTestDefinition GetSetupDefinition();
        IApplicationTestDefinition RecallDefinition(IApplicationTestDescriptor descriptor);
        DateTime GetLastWriteTime(IApplicationTestDescriptor descriptor);
        /// <summary>
        /// Sizes come back as a list of longs rather than one number, so one descriptor can report
        /// several sizes.
        /// </summary>
        List<long> GetFileSize(IApplicationTestDescriptor descriptor);
        List<long> GetChildrenFileSize(IApplicationTestDescriptor descriptor);
        void AssertUniqueness(IApplicationTestDefinition definition);
        IApplicationTestDescriptor StoreDefinition(IApplicationTestDefinition definition);
        void DeleteDefinition(IApplicationTestDescriptor descriptor);
        void DeleteSetupDefinition();

        void ImportDefinitions(PackageTransporter transporter);
        void UpdateDefinitions(PackageTransporter transporter);
        void UpdateDefinitions(PackageTransporter transporter, string[] targetModels);
        PackageTransporter ExportDefinition(IApplicationTestDescriptor descriptor);
        /// <summary>
        /// Every element of targets is an IApplicationTestDescriptor.
        /// </summary>
        PackageTransporter ExportDefinition(ArrayList targets);
        PackageTransporter ExportSetupDefinition();
    }

    /// <summary>
    /// Has the smallest surface of the four: a catalog and SetUp from one of its descriptors;
    /// Program.cs uses exactly this pair.
    /// </summary>
    public interface IPrimitiveTestSetupFixture : ITestSetupFixture
    {
        IPrimitiveTestCatalog Catalog { get; }
        new IPrimitiveTestSetup Setup { get; }

        void SetUp(IPrimitiveTestDescriptor descriptor);
    }

    public interface ITracerTestSetupFixture : ITestSetupFixture
    {
        /// <summary>
        /// False when the connected analyzer model cannot run the tracer.
        /// </summary>
        bool Executable { get; }
        /// <summary>
        /// Like the other specializations, new hides the base Setup, here with the tracer setup
        /// type.
        /// </summary>
        new ITracerTestSetup Setup { get; }

        /// <summary>
        /// Setup templates: each key is a folder, each value lists the template names in it.
        /// </summary>
        IList<KeyValuePair<string, IList<string>>> QueryConfigurationMaps();
        /// <summary>
        /// The key's shape fits one folder paired with one template name from the lists
        /// QueryConfigurationMaps returns.
        /// </summary>
        bool ApplyConfiguration(KeyValuePair<string, string> key);
        /// <summary>
        /// Graphic traits travel as a raw byte array in this interface, so callers store what they
        /// recalled without reading it.
        /// </summary>
        byte[] RecallGraphicTraits();
        void StoreGraphicTraits(byte[] traits);
    }

    /// <summary>
    /// Runs on-hand setups: the one chosen by key, or every subjected one in order.
    /// </summary>
    public interface IPresetTestSetupFixture : ITestSetupFixture
    {
        /// <summary>
        /// Write-only: callers can set the abort flag but cannot read it back through this
        /// interface.
        /// </summary>
        bool Aborting { set; }

        /// <summary>
        /// Unlike the other SetUp methods, this one selects by a string key and reports its outcome
        /// as a bool.
        /// </summary>
        bool SetUp(string key);
    }
}
