/*
 * Interface for the set of test-view fixtures, one of which is the working fixture the console
 * runs.
 */
using System.Threading;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// The fixtures of the test view; one of them is the working fixture the console runs.
    /// </summary>
    public interface ITestSetupFixtureSet
    {
        /// <summary>
        /// Program.cs assigns the primitive fixture here only after calling its SetUp, so the
        /// console runs a fixture that is already set up.
        /// </summary>
        ITestSetupFixture Working { get; set; }
        IApplicationTestSetupFixture ApplicationTest { get; }
        IPrimitiveTestSetupFixture PrimitiveTest { get; }
        ITracerTestSetupFixture TracerTest { get; }
        IPresetTestSetupFixture PresetTest { get; }
        IMatrixManipulation MatrixManipulationService { get; }

        /// <summary>
        /// Each change signal is a pair of AutoResetEvents, an asserter and a syncer, the same
        /// pairing IConsole uses for data-ready.
        /// </summary>
        AutoResetEvent WorkingTestSetupChangeAsserter { get; }
        AutoResetEvent WorkingTestSetupChangeSyncer { get; }
        AutoResetEvent ParameterChangeAsserter { get; }
        AutoResetEvent ParameterChangeSyncer { get; }

        void ImportWorkingTestSetup(PackageTransporter transporter);
        PackageTransporter ExportWorkingTestSetup();
        void ClearLastResult();
    }
}
