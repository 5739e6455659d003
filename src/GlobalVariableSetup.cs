/*
 * Stores the saved global-variable definitions together with a separate working copy that the
 * editing interface changes. The working copy is refilled from the saved set whenever Variables is
 * assigned or Revert is called. PerformSave copies the working set back, calls Save, and then
 * registers all variables with GlobalVariableProvider again. IsModified compares the two sets by
 * content.
 */
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Bench
{
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("GlobalVariableSetup", Namespace = "Agilent.B1500.Test.Bench")]
    [Guid("BCBDF671-8246-4B2F-85F1-D74059D7F50B")]
    public class GlobalVariableSetup : FunctionModule, IGlobalVariableSetup
    {
        private GlobalVariableDefinitionSet definitionSet;
        /// <summary>
        /// Working copy edited through IGlobalVariableSetup; only definitionSet is exposed as the
        /// serialized Variables value.
        /// </summary>
        [XmlIgnore] private GlobalVariableDefinitionSet definitionSetForEdit;

        public GlobalVariableSetup()
        {
            definitionSet = new GlobalVariableDefinitionSet();
            definitionSetForEdit = new GlobalVariableDefinitionSet();
        }

        #region Value
        [XmlElement("Variables")]
        public GlobalVariableDefinitionSet Variables
        {
            get { return definitionSet; }
            // Assigning also resets the working copy to the new content, so the two sets start out
            // equal.
            set { definitionSet = value; setEditBuffer(); }
        }
        #endregion

        #region Method
        public void UpdateGlobalVariableProvider()
        {
            definitionSet.UpdateGlobalVariableProvider();
        }
        #endregion

        #region IGlobalVariableSetup
        [XmlIgnore]
        IGlobalVariableDefinitionSet IGlobalVariableSetup.DefinitionSetForEdit
        {
            get
            {
                if (definitionSetForEdit == null) setEditBuffer();
                return definitionSetForEdit;
            }
        }

        bool IGlobalVariableSetup.IsModified()
        {
            return ((definitionSet != null)
                 && (definitionSetForEdit != null)
                 && !definitionSet.IsEqual(definitionSetForEdit));
        }

        bool IGlobalVariableSetup.CanPaste()
        {
            return definitionSetForEdit.CanPaste();
        }

        void IGlobalVariableSetup.PerformSave()
        {
            // The working content is copied before Save so the saved data includes it. The
            // provider is updated last, from the saved set.
            definitionSet.ReplaceContentWith(definitionSetForEdit);
            Save();
            UpdateGlobalVariableProvider();
        }

        void IGlobalVariableSetup.Revert()
        {
            setEditBuffer();
        }

        void IGlobalVariableSetup.Validate()
        {
            definitionSetForEdit.Validate();
        }
        #endregion

        #region Internal
        private void setEditBuffer()
        {
            // ReplaceContentWith clones the definitions, so edits to the working copy do not touch
            // definitionSet until PerformSave.
            definitionSetForEdit.ReplaceContentWith(definitionSet);
        }
        #endregion
    }
}
