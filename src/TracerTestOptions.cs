/*
 * Serializable holder for two tracer-test flags, both false by default. Each flag has an explicit
 * ITracerTestOptions property and a public XML-tagged property that read and write the same field,
 * so a change through one is seen through the other. Deriving from MarshalByRefObject lets the
 * object be used by reference across application-domain boundaries.
 */
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using System;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Bench
{
    [XmlRoot("TracerTestOptions", Namespace = "Agilent.B1500.Test.Bench")]
    [Serializable]
    public class TracerTestOptions : MarshalByRefObject, ITracerTestOptions
    {
        /// <summary>
        /// Each field backs two properties, so both setters must keep storing the same value.
        /// </summary>
        private bool transformToFixedRange;
        private bool acquireAllDataAsDefault;

        /// <summary>
        /// XmlSerializer builds the object through this constructor, so a document without these
        /// elements leaves both flags false.
        /// </summary>
        public TracerTestOptions()
        {
            transformToFixedRange = false;
            acquireAllDataAsDefault = false;
        }

        #region ITracerTestOptions
        [XmlIgnore]
        bool ITracerTestOptions.TransformToFixedRange
        {
            get
            {
                return transformToFixedRange;
            }
            set
            {
                transformToFixedRange = value;
            }
        }

        [XmlElement("TransformToFixedRange")]
        public bool TransformToFixedRange
        {
            get
            {
                return transformToFixedRange;
            }
            set
            {
                transformToFixedRange = value;
            }
        }
        #endregion

        #region Value
        [XmlIgnore]
        bool ITracerTestOptions.AcquireAllDataAsDefault
        {
            get
            {
                return acquireAllDataAsDefault;
            }
            set
            {
                acquireAllDataAsDefault = value;
            }
        }

        [XmlElement("AcquireAllDataAsDefault")]
        public bool AcquireAllDataAsDefault
        {
            get
            {
                return acquireAllDataAsDefault;
            }
            set
            {
                acquireAllDataAsDefault = value;
            }
        }
        #endregion
    }
}
