/*
 * Converts I/V tracer test setups from other tracer models into the B2900A setup type. The one
 * registered converter tries each supported source type in turn. A match is exported to a
 * transport setup and imported into a new B2900A setup. Import failures come back as a conversion
 * exception that carries the model and setup title.
 */
using System;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest;

namespace Agilent.B1500.Test.Bench
{
    public class AgB2900ATracerTestSetupConverter : TracerTestSetupConverter
    {
        public AgB2900ATracerTestSetupConverter(string model) : base(model) { }

        /// <summary>
        /// Only one converter is registered, so only I/V trace setups can be converted.
        /// </summary>
        protected override Converter[] CreateConverters()
        {
            return new Converter[]{
                new Converter(ConvertIvTrace),
            };
        }

        /// <summary>
        /// Each source type is tried in order and the first successful cast wins. A null result
        /// means the target matches neither type.
        /// </summary>
        TracerTestSetup ConvertIvTrace(TracerTestSetup target)
        {
            { var setup = target as Agilent.B1500.Test.Methods.TracerTest.IvTracerTestSetup;        if (setup != null) return Convert(setup); }
            { var setup = target as Agilent.B1500.Test.Methods.TracerTest.AgE5270B.IvTracerTestSetup; if (setup != null) return Convert(setup); }

            return null;
        }

        Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestSetup Convert(Agilent.B1500.Test.Methods.TracerTest.IvTracerTestSetup target)
        {
            // The source is serialized to the transport form first, so the new setup is built only
            // from what it exported.
            Agilent.B1500.Transport.TestSetup exp; target.Export(out exp);
            var setup = new Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestSetup();
            try
            {
                setup.Import(exp);
            }
            catch (Agilent.B1500.Nls.NlsException nlsex)
            {
                // The NLS and system exceptions are wrapped with the model and the exported title,
                // while exceptions of any other type propagate unchanged.
                throw new TestSetupConversionFailureException(model, exp.Title, nlsex);
            }
            catch (SystemException sysex)
            {
                throw new TestSetupConversionFailureException(model, exp.Title, sysex);
            }

            return setup;
        }

        Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestSetup Convert(Agilent.B1500.Test.Methods.TracerTest.AgE5270B.IvTracerTestSetup target)
        {
            Agilent.B1500.Transport.TestSetup exp; target.Export(out exp);
            var setup = new Agilent.B1500.Test.Methods.TracerTest.AgB2900A.IvTracerTestSetup();
            try
            {
                setup.Import(exp);
            }
            catch (Agilent.B1500.Nls.NlsException nlsex)
            {
                throw new TestSetupConversionFailureException(model, exp.Title, nlsex);
            }
            catch (SystemException sysex)
            {
                throw new TestSetupConversionFailureException(model, exp.Title, sysex);
            }

            return setup;
        }
    }
}
