/*
 * Keeps an ordered list of GlobalVariableDefinition objects and a one-item clipboard, and
 * implements the list editing behind IGlobalVariableDefinitionSet. The editing covers add with a
 * generated unique name, copy, paste by insert, move with wrap-around, remove and validate. The
 * public Variables property is the XML-serialized list; its setter clones every incoming
 * definition, while the copy constructor shares them. ReplaceContentWith transfers both the list
 * and the clipboard, and UpdateGlobalVariableProvider clears the provider before registering each
 * definition again.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using Agilent.B1500.ObjectModels;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Bench
{
    [XmlRoot("GlobalVariableDefinitionSet", Namespace = "Agilent.B1500.Test.Bench")]
    [Serializable]
    public class GlobalVariableDefinitionSet : VolatileObject, IGlobalVariableDefinitionSet
    {
        /// <summary>
        /// The type names on offer; the Types property builds one descriptor for each on first use.
        /// </summary>
        private static string[] TYPE_LIST = new string[] { "Numeric", "String", "Vector" };
        /// <summary>
        /// Static, so one DescriptorSet is built lazily and shared by all instances.
        /// </summary>
        private static DescriptorSet types = null;

        /// <summary>
        /// Clipboard for Copy and Insert; null means there is nothing to paste, which is what
        /// CanPaste reports.
        /// </summary>
        private GlobalVariableDefinition copied;

        private List<GlobalVariableDefinition> variables;

        public GlobalVariableDefinitionSet()
        {
            variables = new List<GlobalVariableDefinition>();
        }

        /// <summary>
        /// Unlike the Variables setter, this adds the source's definition objects themselves, so
        /// both sets hold the same instances. The clipboard is not copied.
        /// </summary>
        protected GlobalVariableDefinitionSet(GlobalVariableDefinitionSet obj) : base(obj)
        {
            variables = new List<GlobalVariableDefinition>();
            List<GlobalVariableDefinition> list = obj.Variables;
            foreach (GlobalVariableDefinition definition in list) variables.Add(definition);
        }

        #region IGlobalVariableDefinitionSet
        [XmlIgnore]
        IGlobalVariableDefinition IGlobalVariableDefinitionSet.this[int index]
        {
            get
            {
                AssertIndex(index);
                return variables[index];
            }
        }

        [XmlIgnore]
        List<IGlobalVariableDefinition> IGlobalVariableDefinitionSet.Variables
        {
            get 
            {
                // Returns a new list on each call, so adding to or removing from it does not
                // change the set.
                List<IGlobalVariableDefinition> list = new List<IGlobalVariableDefinition>();
                foreach (GlobalVariableDefinition definition in variables) list.Add(definition);
                return list;
            }
        }
        #endregion

        #region Value
        [XmlElement("Variable")]
        public List<GlobalVariableDefinition> Variables
        {
            get 
            { 
                return variables;
            }
            // Keeps the same list instance and fills it with clones, so later edits to the source
            // definitions do not reach this set. A null value leaves the set empty.
            set 
            {
                variables.Clear();

                if (value != null)
                {
                    foreach (GlobalVariableDefinition definition in value) 
                        variables.Add((GlobalVariableDefinition)definition.Clone());
                }
            }
        }
        #endregion

        #region Methods
        public bool IsEqual(GlobalVariableDefinitionSet obj)
        {
            if (obj == null) return false;

            List<GlobalVariableDefinition> list = obj.Variables;

            // This set's list is created in the constructor and only cleared, never nulled, so a
            // null list in obj yields false.
            if (list == null) return (variables == null);
            // Order matters: the same definitions in a different order are reported as unequal.
            if (list.Count != variables.Count) return false;

            for (int i = 0; i < list.Count; i++)
            {
                GlobalVariableDefinition variable1 = list[i];
                GlobalVariableDefinition variable2 = variables[i];
                if (!IsVariablesEqual(variable1, variable2)) return false;
            }

            return true;
        }

        public bool CanPaste()
        {
            return (copied != null);
        }

        public void ReplaceContentWith(GlobalVariableDefinitionSet src)
        {
            // The Variables setter clones each definition and the clipboard is cloned too, so
            // afterwards the two sets hold separate definition objects.
            if (src == null) throw new ArgumentNullException();

            Variables = src.Variables;
            copied = (src.copied == null) ? null : (GlobalVariableDefinition)src.copied.Clone();
        }

        public void UpdateGlobalVariableProvider()
        {
            // Clearing first makes variables removed from the set disappear from the provider as
            // well. Definitions are then added in list order.
            GlobalVariableProvider.Clear();
            foreach (GlobalVariableDefinition definition in variables) definition.UpdateGlobalVariableProvider();
        }

        public void Validate()
        {
            AssertUniqueVariables(variables);
        }

        /// <summary>
        /// Names are trimmed before comparison and the check is case-sensitive. For example, "A"
        /// and " A " clash, but "A" and "a" do not. A null name throws through Throw.ForNull.
        /// </summary>
        public static void AssertUniqueVariables(List<GlobalVariableDefinition> variables)
        {
            IList<string> foundNames = new List<string>();

            foreach (IGlobalVariableDefinition definition in variables)
            {
                string name = definition.Name;
                Throw.ForNull(name);

                if (foundNames.Contains(name.Trim()))
                    throw new DuplicateVariableNameException(name.Trim());

                foundNames.Add(name.Trim());
            }
        }
        #endregion

        #region IGlobalVariableDefinitionSet
        [XmlIgnore]
        IDescriptorSet IGlobalVariableDefinitionSet.Types
        {
            get
            {
                if (types == null)
                {
                    types = new DescriptorSet();

                    foreach (string t in TYPE_LIST) 
                        types.Add(new Descriptor(t));
                }

                return types;
            }
        }

        [XmlIgnore]
        int IGlobalVariableDefinitionSet.Count
        {
            get { return variables.Count; }
        }

        int IGlobalVariableDefinitionSet.IndexOf(IGlobalVariableDefinition item)
        {
            // An item of any other IGlobalVariableDefinition type throws ArgumentException rather
            // than returning -1.
            GlobalVariableDefinition definition = item as GlobalVariableDefinition;
            if (definition == null) throw new ArgumentException();
            return variables.IndexOf(definition);
        }

        /// <summary>
        /// A new entry gets the next free generated name and the Numeric type. The public setters
        /// are used, so no label check runs.
        /// </summary>
        IGlobalVariableDefinition IGlobalVariableDefinitionSet.Add()
        {
            GlobalVariableDefinition e = new GlobalVariableDefinition();
            e.Name = CreateUniqueIdent();
            e.Type = GlobalVariableDefinition.DefaultType;
            variables.Add(e);
            return e;
        }

        IGlobalVariableDefinition IGlobalVariableDefinitionSet.Insert(int index)
        {
            // Pastes a clone of the clipboard, so the clipboard survives and can be pasted again.
            // An index equal to Count appends.
            if (copied == null) throw new InvalidOperationException();
            if (variables.Count < index) throw new ArgumentOutOfRangeException("index");

            GlobalVariableDefinition e = (GlobalVariableDefinition)copied.Clone();
            variables.Insert(index, e);
            return e;
        }

        void IGlobalVariableDefinitionSet.Copy(int index)
        {
            AssertIndex(index);
            // Stores a clone, so later edits to the listed item do not change what gets pasted.
            copied = (GlobalVariableDefinition)variables[index].Clone();
        }

        int IGlobalVariableDefinitionSet.Move(IGlobalVariableDefinition item, int step)
        {
            if (item == null) throw new ArgumentNullException();

            // The item must be a GlobalVariableDefinition already in the list; otherwise IndexOf
            // gives -1 and the method throws.
            int curIndex = variables.IndexOf(item as GlobalVariableDefinition);
            if (curIndex < 0) throw new ArgumentException();

            // The target index wraps around. With 3 items, moving index 2 by +1 gives 0, and
            // moving index 0 by -1 gives 2. The index is computed on the full count and then used
            // for insertion into the list after removal.
            int index = CirculateIndex(curIndex + step);
            variables.RemoveAt(curIndex);
            variables.Insert(index, (GlobalVariableDefinition)item);
            return index;
        }

        void IGlobalVariableDefinitionSet.Remove(int index)
        {
            AssertIndex(index);
            variables.RemoveAt(index);
        }

        void IGlobalVariableDefinitionSet.Validate()
        {
            Validate();
        }
        #endregion

        #region Internal
        private int CirculateIndex(int index)
        {
            // The C# remainder keeps the sign of the dividend, so a negative result is shifted up
            // by Count. For example, -4 with Count 3 gives -1 and then 2. Move reaches this only
            // after finding the item, so Count is at least 1.
            index %= variables.Count;
            if (index >= 0) return index;
            return variables.Count + index;
        }

        private void AssertIndex(int index)
        {
            if ((index < 0) || (index >= variables.Count))
                throw new ArgumentOutOfRangeException("index");
        }

        private static bool IsVariablesEqual(GlobalVariableDefinition var1, GlobalVariableDefinition var2)
        {
            if (var1 == null) return (var2 == null);
            return var1.IsEqual(var2);
        }

        /// <summary>
        /// Compares untrimmed names with a case-sensitive Equals; a null ident is never found.
        /// </summary>
        private bool Contains(string ident)
        {
            if (ident != null)
            {
                foreach (GlobalVariableDefinition definition in variables)
                {
                    if (ident.Equals(definition.Name)) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries GVariable1, GVariable2 and so on, and returns the first unused name. If every
        /// number from 1 to 9999 is taken, it returns the bare prefix without checking it.
        /// </summary>
        private string CreateUniqueIdent()
        {
            for (int i = 1; i < 10000; i++)
            {
                string n = GlobalVariableDefinition.DefaultName + i.ToString();
                if (Contains(n)) continue;
                return n;
            }

            return GlobalVariableDefinition.DefaultName;
        }
        #endregion
    }
}
