/*
 * Converts tracer test setups from one instrument-specific type to another by exporting the source
 * and importing the serialized form into a new instance of the target type. The base class passes
 * non-tracer setups through and tries, in order, each converter a subclass supplies. The first
 * non-null result wins, and no match returns the setup unchanged. Each subclass recognizes two
 * source types and wraps import failures in TestSetupConversionFailureException, which carries the
 * model and the setup title.
 */
using System;

namespace Agilent.B1500.Test.Bench
{
    using Bench.ServiceInterface;
    using Methods.TracerTest;
    using Nls;

    /// <summary>
    /// abstract tracer test setup converter
    /// </summary>
    public abstract class TracerTestSetupConverter
    {
        /// <summary>
        /// test setup conversion delegate
        /// </summary>
        /// <param name="setup">tracer test setup</param>
        /// <returns>converted tracer test setup</returns>
        protected delegate TracerTestSetup Converter(TracerTestSetup setup);

        /// <summary>
        /// construtor
        /// </summary>
        /// <param name="model">target spa model</param>
        protected TracerTestSetupConverter(string model)
        {
            // A null model is stored as an empty string, so failure exceptions always carry a
            // non-null model.
            this.model = model == null ? string.Empty : model;
        }

        /// <summary>
        /// convert test setup
        /// </summary>
        /// <param name="setup">test setup</param>
        /// <returns>converted test setup</returns>
        public Methods.TestSetup Convert(Methods.TestSetup setup)
        {
            var tracer = setup as TracerTestSetup;
            // Anything that is not a TracerTestSetup, null included, is returned as is.
            return tracer != null ? this.Convert(tracer) : setup;
        }

        TracerTestSetup Convert(TracerTestSetup setup)
        {
            // CreateConverters is called anew for each conversion. A converter signals no match by
            // returning null.
            foreach (Converter converter in this.CreateConverters())
            {
                var converted = converter(setup);
                if (converted != null)
                    return converted;
            }

            return setup;
        }

        /// <summary>
        /// create test setup converters per spa
        /// </summary>
        /// <returns>converters</returns>
        protected abstract Converter[] CreateConverters();

        /// <summary>
        /// target spa model
        /// </summary>
        protected readonly string model;
    }   // TracerTestSetupConverter


    /// <summary>
    /// agb1500a tracer test setup converter
    /// </summary>
    public class AgB1500ATracerTestSetupConverter : TracerTestSetupConverter
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="model">target spa model</param>
        public AgB1500ATracerTestSetupConverter(string model)
            : base(model)
        {
        }

        /// <summary>
        /// create test setup converters per spa
        /// </summary>
        /// <returns>converters</returns>
        protected override Converter[] CreateConverters()
        {
            return new Converter[] { this.ConvertIvTracer };
        }

        /// <summary>
        /// Checks the AgB2900A type first, then the AgE5270B IvTracerTestSetup type. Any other
        /// setup gives null, so the base Convert returns it unchanged.
        /// </summary>
        TracerTestSetup ConvertIvTracer(TracerTestSetup target)
        {
            var agb2900a = target as Methods.TracerTest.AgB2900A.IvTracerTestSetup;
            if (agb2900a != null)
                return this.Convert(agb2900a);
            var age5270b = target as Methods.TracerTest.AgE5270B.IvTracerTestSetup;
            if (age5270b != null)
                return this.Convert(age5270b);
            return null;
        }

        IvTracerTestSetup Convert(Methods.TracerTest.AgB2900A.IvTracerTestSetup target)
        {
            // Export failures are not wrapped here; only the import below is guarded.
            Transport.TestSetup serialized; ((Methods.TestSetup)target).Export(out serialized);
            var setup = new IvTracerTestSetup();
            try
            {
                ((Methods.TestSetup)setup).Import(serialized);
            }
            catch (NlsException e)
            {
                // An NlsException or SystemException from the import becomes a
                // TestSetupConversionFailureException built with the model, the serialized title
                // and the caught exception.
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            return setup;
        }

        IvTracerTestSetup Convert(Methods.TracerTest.AgE5270B.IvTracerTestSetup target)
        {
            // Follows the same export-then-import path as the AgB2900A overload; only the source
            // type differs.
            Transport.TestSetup serialized; ((Methods.TestSetup)target).Export(out serialized);
            var setup = new IvTracerTestSetup();
            try
            {
                ((Methods.TestSetup)setup).Import(serialized);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            return setup;
        }

    }   // AgB1500ATracerTestSetupConverter


    /// <summary>
    /// age5270b tracer test setup converter
    /// </summary>
    public class AgE5270BTracerTestSetupConverter : TracerTestSetupConverter
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="model">target spa model</param>
        public AgE5270BTracerTestSetupConverter(string model)
            : base(model)
        {
        }

        /// <summary>
        /// create test setup converters per spa
        /// </summary>
        /// <returns>converters</returns>
        protected override Converter[] CreateConverters()
        {
            return new Converter[] { this.ConvertIvTrace };
        }

        /// <summary>
        /// Checks the IvTracerTestSetup type before the AgB2900A type, and the first match picks
        /// the overload. An unmatched setup gives null.
        /// </summary>
        TracerTestSetup ConvertIvTrace(TracerTestSetup target)
        {
            var agb1500a = target as IvTracerTestSetup;
            if (agb1500a != null)
                return this.Convert(agb1500a);
            var agb2900a = target as Methods.TracerTest.AgB2900A.IvTracerTestSetup;
            if (agb2900a != null)
                return this.Convert(agb2900a);
            return null;
        }

        /// <summary>
        /// Produces an AgE5270B IvTracerTestSetup through the same export-then-import path, with
        /// the same exception wrapping.
        /// </summary>
        Methods.TracerTest.AgE5270B.IvTracerTestSetup Convert(IvTracerTestSetup target)
        {
            Transport.TestSetup serialized; ((Methods.TestSetup)target).Export(out serialized);
            var setup = new Methods.TracerTest.AgE5270B.IvTracerTestSetup();
            try
            {
                ((Methods.TestSetup)setup).Import(serialized);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            return setup;
        }

        /// <summary>
        /// Follows the same path and wrapping for an AgB2900A source.
        /// </summary>
        Methods.TracerTest.AgE5270B.IvTracerTestSetup Convert(Methods.TracerTest.AgB2900A.IvTracerTestSetup target)
        {
            Transport.TestSetup serialized; ((Methods.TestSetup)target).Export(out serialized);
            var setup = new Methods.TracerTest.AgE5270B.IvTracerTestSetup();
            try
            {
                ((Methods.TestSetup)setup).Import(serialized);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(this.model, serialized.Title, e);
            }
            return setup;
        }
    }   // AgE5270BTracerTestSetupConverter
}
