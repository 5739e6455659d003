/*
 * Tests global variable definitions. They are edited through DefinitionSetForEdit, checked with
 * Validate, and published to GlobalVariableProvider only by PerformSave. A newly created bench
 * publishes the saved definitions again, and Revert discards unsaved edits.
 */
using System.Linq;

using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Xunit;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Job 26: global variable definitions edited, validated, saved and pushed to the script engine.
    /// </summary>
    public class GlobalVariableTests : BenchFixture
    {
        /// <summary>
        /// The provider keeps values after a bench closes, so it is emptied here to stop one test's
        /// variables from showing in the next.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            GlobalVariableProvider.Clear();
        }

        private IGlobalVariableSetup Setup
        {
            get { return ((ITestBench)Bench).GlobalVariables; }
        }

        [Fact]
        public void SavedDefinitionsReachTheProviderAndTheNextBench()
        {
            // Add names new definitions GVariable1, GVariable2 and so on in order. That is why the
            // provider is read under "GVariable1" below.
            IGlobalVariableDefinitionSet edit = Setup.DefinitionSetForEdit;
            IGlobalVariableDefinition gain = edit.Add();
            gain.NumericInitialValue = 1.5;
            IGlobalVariableDefinition lot = edit.Add();
            lot.Type = "String";
            lot.StringInitialValue = "W17";
            // Copying gain's name creates a duplicate, so Validate throws. It passes again only
            // after the rename to "Lot".
            lot.Name = gain.Name;
            Assert.Throws<DuplicateVariableNameException>(() => Setup.Validate());
            lot.Name = "Lot";
            Setup.Validate();
            Setup.PerformSave();

            Assert.Equal(1.5, GlobalVariableProvider.Variables["GVariable1"]);
            Assert.Equal("W17", GlobalVariableProvider.Variables["Lot"]);

            // The provider is cleared before the bench is created again. The values that reappear
            // must therefore come from the new bench loading the saved definitions, which also
            // leaves nothing modified.
            Provider.CloseTestBench();
            GlobalVariableProvider.Clear();
            Bench = (TestBench)Provider.CreateTestBench();
            Assert.Equal(1.5, GlobalVariableProvider.Variables["GVariable1"]);
            Assert.Equal("W17", GlobalVariableProvider.Variables["Lot"]);
            Assert.Equal(new[] { "GVariable1", "Lot" }, Setup.DefinitionSetForEdit.Variables.Select(v => v.Name));
            Assert.False(Setup.IsModified());
            // Saving an unmodified set still republishes every saved definition to the emptied
            // provider.
            GlobalVariableProvider.Clear();
            Setup.PerformSave();
            Assert.Equal(1.5, GlobalVariableProvider.Variables["GVariable1"]);
            Assert.Equal("W17", GlobalVariableProvider.Variables["Lot"]);
        }

        [Fact]
        public void OnlyPerformSaveReplacesTheProviderContent()
        {
            IGlobalVariableDefinitionSet edit = Setup.DefinitionSetForEdit;
            edit.Add();
            IGlobalVariableDefinition vector = edit.Add();
            vector.Type = "Vector";
            vector.VectorInitialValue = new QualifiedDoubleTable(new double[] { 1.0, 2.0 }, new QualifiedDouble());
            // Edits alone do not reach the provider. The values appear only after PerformSave.
            Assert.Empty(GlobalVariableProvider.Variables);
            Assert.True(Setup.IsModified());
            Setup.PerformSave();
            Assert.Equal(new double[] { 1.0, 2.0 }, (double[])GlobalVariableProvider.Variables["GVariable2"]);

            // A pasted copy repeats the name; Revert drops it, and a removal saved drops the variable.
            edit.Copy(0);
            // Copy(0) followed by Insert(2) pastes a second GVariable1 at the end, so Validate
            // reports the repeated name.
            edit.Insert(2);
            Assert.Throws<DuplicateVariableNameException>(() => Setup.Validate());
            Setup.Revert();
            Assert.False(Setup.IsModified());
            // The provider still holds GVariable1 after the removal until PerformSave replaces its
            // content with the remaining definitions.
            Setup.DefinitionSetForEdit.Remove(0);
            Assert.True(GlobalVariableProvider.Variables.ContainsKey("GVariable1"));
            Setup.PerformSave();
            Assert.Equal(new[] { "GVariable2" }, GlobalVariableProvider.Variables.Keys);
        }
    }
}
