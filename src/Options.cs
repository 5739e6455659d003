/*
 * Function module that holds the tracer-test option settings in a single TracerTestOptions object,
 * created with defaults in the constructor. The explicit IOptions property hands out that same
 * object for reading and changing, while the public XML-tagged property lets the serializer read
 * and replace it.
 */
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Bench
{
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("Options", Namespace = "Agilent.B1500.Test.Bench")]
    [Guid("A126686A-8F95-4a7f-9340-CEF3960ACFE2")]
    public class Options : FunctionModule, IOptions
    {
        private TracerTestOptions tracerTestOptions;

        public Options()
        {
            tracerTestOptions = new TracerTestOptions();
        }

        #region IOptions
        [XmlIgnore]
        ITracerTestOptions IOptions.TracerTestOptions
        {
            get
            {
                return tracerTestOptions;
            }
        }
        #endregion

        #region Value
        [XmlElement("TracerTestOptions")]
        public TracerTestOptions TracerTestOptions
        {
            get 
            {
                return tracerTestOptions;
            }
            // Replacing the object also changes what IOptions.TracerTestOptions returns; a null
            // value is stored as it is.
            set
            {
                tracerTestOptions = value;
            }
        }
        #endregion
    }
}
