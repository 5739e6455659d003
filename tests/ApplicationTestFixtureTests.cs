/*
 * Checks the application-test fixture as the bench exposes it. Definitions are stored into the
 * catalog and recalled, set up as the working setup, run or debugged, exported to packages, then
 * deleted and imported or updated again. Store builds a named definition, optionally with
 * procedure calls, and returns the descriptor that SetUp, ExportDefinition and DeleteDefinition
 * take. Catalog is read from the static ApplicationTestManager rather than from the bench, so it
 * reflects every store and delete made through Fixture. Several tests close and reopen the bench
 * through Provider to show what outlives one opening.
 */
using System;
using System.Threading;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 14: application test definitions kept in the catalog, set up, run, debugged and carried
    /// in packages.
    /// </summary>
    public class ApplicationTestFixtureTests : BenchFixture
    {
        /// <summary>
        /// Goes through Bench on every read, so after a test reassigns Bench to a reopened bench
        /// this returns the new bench's fixture.
        /// </summary>
        private IApplicationTestSetupFixture Fixture
        {
            get { return ((ITestBench)Bench).Fixtures.ApplicationTest; }
        }

        private static ApplicationTestCatalog Catalog
        {
            get { return ApplicationTestManager.Catalog; }
        }

        /// <summary>
        /// The profile gets the given name and an empty second argument, and the call strings are
        /// appended to the procedure in the order given. With no calls the procedure stays as the
        /// definition created it.
        /// </summary>
        private IApplicationTestDescriptor Store(string name, params string[] calls)
        {
            ApplicationTestDefinition definition = new ApplicationTestDefinition(new ApplicationTestProfile(name, ""));
            definition.Procedure.Calls.AddRange(calls);
            return Fixture.StoreDefinition(definition);
        }

        [Fact]
        public void StoredDefinitionIsListedAfterReopeningAndRunsToARecord()
        {
            // The description is set on a definition from CreateDefinition, so the later recall
            // shows the stored data outlived the bench.
            ApplicationTestDefinition definition = (ApplicationTestDefinition)Fixture.CreateDefinition();
            definition.Profile.Description = "Vth";
            Fixture.StoreDefinition(definition);
            Provider.CloseTestBench();
            // Bench is reassigned here, so Fixture and Console from now on refer to the new bench,
            // while Catalog still reads the shared manager.
            Bench = (TestBench)Provider.CreateTestBench();

            Assert.Equal(1, Catalog.Count);
            IApplicationTestDescriptor descriptor = Catalog[0];
            Assert.Equal("Vth", ((ApplicationTestDefinition)Fixture.RecallDefinition(descriptor)).Profile.Description);
            Fixture.SetUp(descriptor);
            // Console.Run runs the working fixture's setup, so the application fixture is made the
            // working one after SetUp.
            Bench.Fixtures.Working = Bench.Fixtures.ApplicationTest;
            Console.Run();
            // AnswerUntilIdling returns the number of data blocks answered, so a result of at
            // least one shows the run reached the data-ready handshake.
            Assert.True(AnswerUntilIdling() >= 1);

            // The leaf name is "Untitled" even though the description was set, so the record's
            // name does not come from the description.
            Assert.Equal("Untitled", Console.LastRecord.LeafTestSetup);
            Assert.Null(Console.RuntimeException);
        }

        [Fact]
        public void DebuggedDefinitionRecordsOnlyWhenAsked()
        {
            ApplicationTestDefinition definition = (ApplicationTestDefinition)Fixture.CreateDefinition();
            // One definition is debugged twice, first with recording on and then off.
            foreach (bool recording in new[] { true, false })
            {
                Fixture.SetUpForDebugging(definition, recording);
                ApplicationTestSetup setup = (ApplicationTestSetup)Fixture.Setup;
                Assert.True(setup.Debugging);
                Assert.NotNull(setup.ScriptContext);
                Console.AssertDebugMode();
                // Run goes on its own thread because it waits in the data-ready handshake, which
                // this thread answers by waiting on the asserter and setting the syncer.
                Thread run = new Thread(() => setup.Run());
                run.Start();
                Assert.True(Console.DataReadyAsserter.WaitOne(Timeout));
                Console.DataReadySyncer.Set();
                Assert.True(run.Join(Timeout));
                // Clearing debug mode is what ends the session: afterwards Debugging is false and
                // the console is back to Idling.
                Console.ClearDebugMode();

                Assert.False(setup.Debugging);
                Assert.Equal(States.Idling, Console.State);
                // On the second pass LastRecord must be null although the first pass left a
                // record, so a non-recording debug run does not keep the earlier record.
                Assert.Equal(recording, Console.LastRecord != null);
            }
        }

        [Fact]
        public void ExportedDefinitionIsImportedOnceAndUpdatedWithCategoriesOff()
        {
            ApplicationTestDefinition definition = new ApplicationTestDefinition(new ApplicationTestProfile("Vth", ""));
            definition.Profile.Categories.Add(new ApplicationTestCategory { Name = "MOSFET", Enabled = true });
            IApplicationTestDescriptor descriptor = Fixture.StoreDefinition(definition);
            Fixture.SetUp(descriptor);
            // The definition is both set up and exported before deletion, so the delete has to
            // clear the setup too.
            PackageTransporter package = Fixture.ExportDefinition(descriptor);

            Fixture.DeleteDefinition(descriptor);
            Assert.Equal(0, Catalog.Count);
            // Deleting the definition that is currently set up leaves the fixture with no setup.
            Assert.Null(Fixture.Setup);
            Assert.Throws<ArgumentException>(() => Fixture.SetUp(descriptor));
            Assert.Throws<ArgumentException>(() => Fixture.ExportDefinition(descriptor));

            Fixture.ImportDefinitions(package);
            Assert.True(Catalog[0].RecallDefinition().Profile.Categories[0].Enabled);
            // Importing the same package a second time is refused as a duplicate; replacing an
            // existing definition goes through UpdateDefinitions instead.
            Assert.Throws<ArgumentException>(() => Fixture.ImportDefinitions(package));
            // The update replaces the entry in place: the count stays at one, the category that
            // was exported enabled is now disabled, and the given model is added to TargetModels.
            Fixture.UpdateDefinitions(package, new[] { "B1505A" });

            Assert.Equal(1, Catalog.Count);
            ApplicationTestProfile updated = Catalog[0].RecallDefinition().Profile;
            Assert.False(updated.Categories[0].Enabled);
            Assert.Contains("B1505A", updated.TargetModels);
        }

        [Fact]
        public void DeletingTheWorkingSetupWhileDeletingADefinitionDoesNotDeadlock()
        {
            IApplicationTestDescriptor other = Store("Other");
            DateTime end = DateTime.Now.AddSeconds(3);
            Thread deleting = new Thread(() =>
            {
                // After the first pass "Other" is already gone, so later passes delete a
                // definition that no longer exists, and these deletes must not throw.
                while (DateTime.Now < end)
                {
                    Fixture.DeleteDefinition(other);
                }
            });
            Thread working = new Thread(() =>
            {
                while (DateTime.Now < end)
                {
                    // Each pass stores a fresh definition, sets it up and deletes it through the
                    // setup, so it contends with the other thread for the same catalog.
                    Fixture.SetUp(Store("Working"));
                    Fixture.DeleteSetupDefinition();
                }
            });
            // Background threads do not keep the process alive if one of them hangs after the test
            // fails.
            deleting.IsBackground = working.IsBackground = true;
            deleting.Start();
            working.Start();

            // Each loop ends after 3 seconds, and each Join then allows up to Timeout more.
            // Because of the &&, the working thread is not joined when the deleting one fails to
            // end.
            Assert.True(deleting.Join(Timeout) && working.Join(Timeout), "the fixture deadlocked");
            // A count of zero shows that every definition stored in either loop was removed again.
            Assert.Equal(0, Catalog.Count);
        }

        [Fact]
        public void PackageCallingAMissingApplicationTestIsUnresolved()
        {
            IApplicationTestDescriptor callee = Store("Callee");
            // A call string is a kind, a colon and a name. This one calls the application test
            // "Callee".
            IApplicationTestDescriptor caller = Store("Caller", "Application Test:Callee");
            IApplicationTestDescriptor classic = Store("Classic", "Classic Test:Nothing");
            PackageTransporter package = Fixture.ExportDefinition(caller);
            // Exporting succeeds even though the classic call names nothing, so the problem only
            // surfaces on import.
            PackageTransporter unknown = Fixture.ExportDefinition(classic);
            Fixture.DeleteDefinition(caller);
            Fixture.DeleteDefinition(callee);

            // The caller's package does not bring the callee with it, so importing it after both
            // are deleted fails. TestName is the importing test and KeywordBody is the part of the
            // call after the colon.
            UnresolvedApplicationTestException e = Assert.Throws<UnresolvedApplicationTestException>(() => Fixture.ImportDefinitions(package));
            Assert.Equal("Caller", e.TestName);
            Assert.Equal("Callee", e.KeywordBody);
            Assert.Throws<UnresolvedApplicationTestException>(() => Fixture.UpdateDefinitions(package));
            // For the unknown component the exception's Keyword is the full call string.
            Assert.Equal("Classic Test:Nothing", Assert.Throws<UnknownProgramComponentImportedException>(() => Fixture.ImportDefinitions(unknown)).Keyword);
            // Only "Classic" is left, so the failed imports and the failed update added nothing to
            // the catalog.
            Assert.Equal(1, Catalog.Count);

            // Once a test named "Callee" exists again, the same package imports.
            Store("Callee");
            Fixture.ImportDefinitions(package);
            Assert.True(Catalog.IndexOf("Caller") >= 0);
        }
    }
}
