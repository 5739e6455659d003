/*
 * Holds one user-defined global script variable: its name, type (Numeric, String or Vector),
 * description, a string initial value and a vector of doubles. It can register itself with
 * GlobalVariableProvider. Two sets of members share the same fields. The public XML-tagged
 * properties store values with at most trimming, while the explicit IGlobalVariableDefinition
 * members validate the name and type, parse the numeric value and convert the vector to a
 * QualifiedDoubleTable. Clone and the copy constructor serve the copy-and-edit cycle of the
 * enclosing set, and IsEqual compares content field by field.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Bench
{
    [XmlRoot("GlobalVariableDefinition", Namespace = "Agilent.B1500.Test.Bench")]
    [Serializable]
    public class GlobalVariableDefinition : VolatileObject, IGlobalVariableDefinition
    {
        /// <summary>
        /// Prefix for generated names; GlobalVariableDefinitionSet appends a number, as in
        /// GVariable1.
        /// </summary>
        public const string DefaultName = "GVariable";
        /// <summary>
        /// Type string for numeric variables. New entries get it, and both
        /// UpdateGlobalVariableProvider and AssertVariableType compare against it.
        /// </summary>
        public const string DefaultType = "Numeric";

        private string name;
        private string type;
        private string description;
        private string initialValue;
        private double[] vectorValue;

        public GlobalVariableDefinition()
        {
            return;
        }

        /// <summary>
        /// The vector array is assigned by reference, so both objects refer to the same array until
        /// one of them replaces it.
        /// </summary>
        protected GlobalVariableDefinition(GlobalVariableDefinition obj) : base(obj)
        {
            name = obj.name;
            type = obj.type;
            description = obj.description;
            initialValue = obj.initialValue;
            vectorValue = obj.vectorValue;
        }

        #region IGlobalVariableDefinition
        [XmlIgnore]
        string IGlobalVariableDefinition.Name
        {
            get
            {
                return name;
            }
            set
            {
                // The value is trimmed first, so the label check and the stored name both use the
                // trimmed text.
                string l = value.Trim();
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(l);
                name = l;
            }
        }

        [XmlIgnore]
        string IGlobalVariableDefinition.Type
        {
            get
            {
                return type;
            }
            set
            {
                // AssertVariableType checks the trimmed value before the trimmed form is stored;
                // for example, " Vector " is accepted and stored as "Vector".
                AssertVariableType(value);
                type = value.Trim();
            }
        }

        [XmlIgnore]
        string IGlobalVariableDefinition.Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        [XmlIgnore]
        string IGlobalVariableDefinition.StringInitialValue
        {
            get
            {
                return initialValue;
            }
            set
            {
                initialValue = value;
            }
        }

        [XmlIgnore]
        double IGlobalVariableDefinition.NumericInitialValue
        {
            get
            {
                // Falls back to 0 whenever Double.Parse throws a format, overflow or null-argument
                // exception. For example, "abc" or a null initial value both read as 0.
                double value = 0;

                try
                {
                    value = Double.Parse(initialValue);
                }
                catch (FormatException)
                {
                    // do nothing
                }
                catch (OverflowException)
                {
                    // do nothing
                }
                catch (ArgumentNullException)
                {
                    // do nothing
                }

                return value;
            }
            set
            {
                // The value is stored as text through ToString, and the getter parses it back.
                initialValue = value.ToString();
            }
        }

        [XmlIgnore]
        QualifiedDoubleTable IGlobalVariableDefinition.VectorInitialValue
        {
            get
            {
                // A missing vector is replaced by the one-element array { 0 } and kept, so this
                // getter also writes the field.
                if (vectorValue == null) vectorValue = new double[] { 0 };
                return CreateVectorInitialValue(vectorValue);
            }
            set
            {
                if (value == null)
                {
                    vectorValue = new double[] { 0 };
                    return;
                }

                // Only the element at index 0 of the table is taken and copied into a fresh array,
                // so the caller's array is not kept.
                double[] vcVals = value[0];

                vectorValue = new double[vcVals.Length];
                vcVals.CopyTo(vectorValue, 0);
            }
        }

        /// <summary>
        /// Every vector table gets the same QualifiedDouble settings, which are built fresh on each
        /// call.
        /// </summary>
        protected static QualifiedDoubleTable CreateVectorInitialValue(double[] values)
        {
            return new QualifiedDoubleTable(values, new QualifiedDouble(0, Int32.MaxValue, 1e-18, new ValidValidityQualifier()));
        }
        #endregion

        #region Value
        [XmlElement("Name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // This setter is used for XML. It only trims and skips the label check done by the
                // interface setter, so deserialized names are stored as read apart from trimming.
                // Null stays null.
                name = (value == null) ? value : value.Trim();
            }
        }

        [XmlElement("Type")]
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                // As with Name, no type check runs here; only the interface setter calls
                // AssertVariableType.
                type = (value == null) ? value : value.Trim();
            }
        }

        [XmlElement("Description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        [XmlElement("InitialValue")]
        public string InitialValue
        {
            get
            {
                return initialValue;
            }
            set
            {
                initialValue = value;
            }
        }

        /// <summary>
        /// This property has no XmlElement attribute, but it is public and read/write, so
        /// XmlSerializer still writes it under its property name.
        /// </summary>
        public double[] VectorVale
        {
            get
            {
                return vectorValue;
            }
            set
            {
                vectorValue = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Registers the variable with GlobalVariableProvider according to its type. Numeric and
        /// String pass the initial value text, and Vector passes the array. Any other type string
        /// adds nothing.
        /// </summary>
        public void UpdateGlobalVariableProvider()
        {
            if (type.Equals(DefaultType))
            {
                GlobalVariableProvider.AddNumericVariable(name, initialValue);
                return;
            }
            if (type.Equals("String"))
            {
                GlobalVariableProvider.AddStringVariable(name, initialValue);
                return;
            }
            if (type.Equals("Vector"))
            {
                GlobalVariableProvider.AddVectorVariable(name, vectorValue);
            }
        }

        public override object Clone()
        {
            return new GlobalVariableDefinition(this);
        }

        /// <summary>
        /// Compares name, type, description, initial value and the vector values; a missing vector
        /// reads as { 0 }, as VectorInitialValue gives it.
        /// </summary>
        public bool IsEqual(GlobalVariableDefinition obj)
        {
            if (obj == null) return false;
            if (this.Equals(obj)) return true;

            return (IsStringEqual(obj.Name, Name)
                 && IsStringEqual(obj.Type, Type)
                 && IsStringEqual(obj.Description, Description)
                 && IsStringEqual(obj.InitialValue, InitialValue)
                 && (obj.vectorValue ?? new double[] { 0 }).SequenceEqual(vectorValue ?? new double[] { 0 }));
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive comparison. Two nulls are equal, and null never equals a
        /// non-null string.
        /// </summary>
        private static bool IsStringEqual(string str1, string str2)
        {
            if (str1 == null) return str2 == null;
            return str1.Equals(str2);
        }

        /// <summary>
        /// Accepts only the three type names after trimming. The comparison is case-sensitive, so
        /// "numeric" throws ArgumentOutOfRangeException, and a null value throws through
        /// Throw.ForNull.
        /// </summary>
        private void AssertVariableType(string type)
        {
            Throw.ForNull(type);

            string trimed = type.Trim();

            if (!trimed.Equals(DefaultType) && !trimed.Equals("String") && !trimed.Equals("Vector"))
                throw new ArgumentOutOfRangeException("Type");
        }
        #endregion
    }
}
