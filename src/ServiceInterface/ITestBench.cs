using System.Threading;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Analysis.Methods.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Products.ServiceInterface;

namespace Agilent.B1500.Test.Bench.ServiceInterface
{
    /// <summary>
    /// The test bench as the host program sees it: console, fixtures, records and settings.
    /// </summary>
    public interface ITestBench
    {
        IConsole Console { get; }
        ITestSetupFixtureSet Fixtures { get; }
        IOnhandSetupListSet OnhandSetups { get; }
        ITestRecordingSetup RecordingSetup { get; }
        ITestRecordHeap Records { get; }
        ITestResultDepository Depository { get; }
        IAnalysisPreferenceSuite AnalysisPreferenceSuite { get; }
        IAnalysisSuiteControl AnalysisSuiteControl { get; }
        IAlwgPatternList AlwgPatternLibrary { get; }
        IThermometer Thermometer { get; }
        IOptions Options { get; }
        IGlobalVariableSetup GlobalVariables { get; }

        string TargetTag { get; set; }
        AutoResetEvent TargetTagChanged { get; }

        /// <summary>
        /// PostUICommand stores the command, sets the asserter and waits for the syncer.
        /// </summary>
        UIControlCommands UIControlCommand { get; }
        AutoResetEvent UIControlRequestedAsserter { get; }
        AutoResetEvent UIControlRequestedSyncer { get; }
        void PostUICommand(UIControlCommands command);

        ITestRecord FindTestRecord(IAnalysisSuite suite);
        void Recall(ITestSetupSequenceItem ohs);
        void Recall(ITestRecord record);
        IAnalysisSuite[] RecallAnalysis(ITestRecord[] records);
        IAnalysisSuite[] RecallAnalysis(ITestRecord[] records, out ITestSetup[] testSetups);
        void StoreAnalysis(IAnalysisSuite suite);
        void StoreAsOnhandSetup();
    }

    /// <summary>
    /// Commands the bench relays to the user interface through ITestBench.PostUICommand.
    /// </summary>
    public enum UIControlCommands
    {
        None,
        Run,
        RunOn,
        StartIteration,
        BreakIteration,
        Abort
    }
}
