/*
 * Converts primitive test setups from other instrument models into AgE5270B setups.
 * CreateConverters registers three dispatchers, for IV sweeps, multi-channel IV sweeps and list IV
 * sweeps. Each one casts the incoming setup against its accepted source types in turn and returns
 * null if none match. A match goes to an overloaded Convert, which exports the source to a
 * Transport.TestSetup and imports that into a new AgE5270B setup. NlsException and SystemException
 * raised by the import become TestSetupConversionFailureException, carrying the model and the
 * setup title.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Nls;
using Ag415xC = Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;
using AgB2900A = Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;
using AgE5270B = Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B;

namespace Agilent.B1500.Test.Bench
{
    /**
     * @htmlonly
     * <hr>
     * @endhtmlonly
     * Converts from primitive test setup elements for other instrument models to an AgE5270B instrument.
     */
    public class AgE5270BPrimitiveTestSetupConverter : PrimitiveTestSetupConverter
    {
        /**
         * @brief Constructs a new converter for AgE5270B that can convert primitive test setup elements.
         * @param model The model name of the target.
         */
        public AgE5270BPrimitiveTestSetupConverter(String model)
            : base(model)
        {
        }

        //  Override
        /**
         * @brief Prepares conversion methods.
         * @par Overriding:
         * PrimitiveTestSetupConverter.CreateConverters
         */
        protected override PrimitiveTestSetupConverter.Converter[] CreateConverters()
        {
            // Unlike the AgB2900A converter, this list has no time-domain sampling entry, so
            // IvtSamplingTestSetup sources get no delegate from this class.
            return new PrimitiveTestSetupConverter.Converter[] {
                new PrimitiveTestSetupConverter.Converter(this.ConvertIvSweep),
                new PrimitiveTestSetupConverter.Converter(this.ConvertMultiChannelIvSweep),
                new PrimitiveTestSetupConverter.Converter(this.ConvertIvListSweep)
            };
        }

        /// <summary>
        /// Sources accepted are the generic, Ag415xC and AgB2900A IV sweeps, checked in that order;
        /// the first successful cast picks the Convert overload.
        /// </summary>
        private PrimitiveTestSetup ConvertIvSweep(PrimitiveTestSetup target)
        {
            IvSweepTestSetup ivsweep = target as IvSweepTestSetup;
            // A null target makes every cast yield null, so it falls through to the null return.
            if (ivsweep != null)
                return this.Convert(ivsweep);

            Ag415xC.IvSweepTestSetup ag415xc_ivsweep = target as Ag415xC.IvSweepTestSetup;
            if (ag415xc_ivsweep != null)
                return this.Convert(ag415xc_ivsweep);

            AgB2900A.IvSweepTestSetup agb2900a_ivsweep = target as AgB2900A.IvSweepTestSetup;
            if (agb2900a_ivsweep != null)
                return this.Convert(agb2900a_ivsweep);

            // Null means this dispatcher does not handle the setup; it is not treated as an error.
            return null;
        }

        /// <summary>
        /// Only the generic and AgB2900A multi-channel types are accepted; no Ag415xC source is
        /// checked.
        /// </summary>
        private PrimitiveTestSetup ConvertMultiChannelIvSweep(PrimitiveTestSetup target)
        {
            MultiChannelIvSweepTestSetup multiapp_ivsweep = target as MultiChannelIvSweepTestSetup;
            if (multiapp_ivsweep != null)
                return (this.Convert(multiapp_ivsweep));

            AgB2900A.MultiChannelIvSweepTestSetup agb2900a_ivsweep = target as AgB2900A.MultiChannelIvSweepTestSetup;
            if (agb2900a_ivsweep != null)
                return (this.Convert(agb2900a_ivsweep));

            return null;
        }

        private PrimitiveTestSetup ConvertIvListSweep(PrimitiveTestSetup target)
        {

            //  Convert from the same setup class type for the different models
            IvListSweepTestSetup listsweep = target as IvListSweepTestSetup;
            // The generic list sweep is tried before the AgB2900A one, and the first successful
            // cast wins. Either way the result is an AgE5270B.IvListSweepTestSetup.
            if (listsweep != null)
                return this.Convert(listsweep);

            AgB2900A.IvListSweepTestSetup agb2900a_listsweep = target as AgB2900A.IvListSweepTestSetup;
            if (agb2900a_listsweep != null)
                return this.Convert(agb2900a_listsweep);

            // Returned for any other setup type.
            return null;
        }

        //  SMU IV Sweep
        private AgE5270B.IvSweepTestSetup Convert(IvSweepTestSetup target)
        {
            // Export is outside the try, so exceptions it raises are not wrapped. The catch blocks
            // rely on setup having been assigned here to read its Title.
            Transport.TestSetup setup;
            target.Export(out setup);
            // A new target object is built on every call.
            AgE5270B.IvSweepTestSetup converted = new AgE5270B.IvSweepTestSetup();
            try
            {
                // The AgE5270B model applies the imported values here; this call is the only one
                // guarded by the catch blocks.
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                // The original NlsException is preserved as the inner exception, together with the
                // base-class model field and the setup title.
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                // Runtime errors such as ArgumentException or InvalidCastException from Import are
                // wrapped the same way; other exception types pass through unchanged.
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            // Returned only after a successful Import.
            return converted;
        }

        /// <summary>
        /// Same round trip as the generic overload; the Ag415xC parameter type lets overload
        /// resolution select it from ConvertIvSweep.
        /// </summary>
        private AgE5270B.IvSweepTestSetup Convert(Ag415xC.IvSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.IvSweepTestSetup converted = new AgE5270B.IvSweepTestSetup();
            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }

        /// <summary>
        /// Serves the AgB2900A branch of ConvertIvSweep.
        /// </summary>
        private AgE5270B.IvSweepTestSetup Convert(AgB2900A.IvSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.IvSweepTestSetup converted = new AgE5270B.IvSweepTestSetup();
            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }

        //  Multi-channel IV Sweep
        private AgE5270B.MultiChannelIvSweepTestSetup Convert(MultiChannelIvSweepTestSetup target)
        {
            // Multi-channel setups follow the same Export, construct, Import sequence into an
            // AgE5270B.MultiChannelIvSweepTestSetup.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.MultiChannelIvSweepTestSetup converted = new AgE5270B.MultiChannelIvSweepTestSetup();

            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }

        private AgE5270B.MultiChannelIvSweepTestSetup Convert(AgB2900A.MultiChannelIvSweepTestSetup target)
        {
            // Reached from the AgB2900A branch of ConvertMultiChannelIvSweep.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.MultiChannelIvSweepTestSetup converted = new AgE5270B.MultiChannelIvSweepTestSetup();

            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }

        //  List IV Sweep
        private AgE5270B.IvListSweepTestSetup Convert(IvListSweepTestSetup target)
        {
            // List sweeps become AgE5270B.IvListSweepTestSetup objects through the same steps.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.IvListSweepTestSetup converted = new AgE5270B.IvListSweepTestSetup();
            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }

        private AgE5270B.IvListSweepTestSetup Convert(AgB2900A.IvListSweepTestSetup target)
        {
            // Handles the AgB2900A list sweep source, with the same error wrapping as the generic
            // overload.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgE5270B.IvListSweepTestSetup converted = new AgE5270B.IvListSweepTestSetup();
            try
            {
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            return converted;
        }
    }
}
