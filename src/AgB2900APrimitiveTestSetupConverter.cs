/*
 * Turns primitive test setups built for other instrument models into AgB2900A setups by passing
 * each one through a transport form. CreateConverters gives the base class four dispatch methods,
 * one per measurement kind. Each dispatcher tries the incoming setup against the source types it
 * accepts and returns null when none match. A matching branch calls an overloaded Convert, which
 * exports the source into a Transport.TestSetup and imports that into a fresh AgB2900A setup of
 * the same kind. Import failures are rethrown as TestSetupConversionFailureException, tagged with
 * the model field and the setup title.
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
     * Converts from primitive test setup elements for other instrument models to an AgB2900A instrument.
     */
    public class AgB2900APrimitiveTestSetupConverter : PrimitiveTestSetupConverter
    {
        /**
         * @brief Constructs a new converter for AgB2900A that can convert primitive test setup elements.
         * @param model The model name of the target.
         */
        public AgB2900APrimitiveTestSetupConverter(String model)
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
            // The four delegates cover IV sweep, multi-channel IV sweep, list IV sweep and
            // time-domain sampling, in that order; a setup kind without a delegate here gets no
            // conversion path to this model from this class.
            return new PrimitiveTestSetupConverter.Converter[] {
                new PrimitiveTestSetupConverter.Converter(this.ConvertIvSweep),
                new PrimitiveTestSetupConverter.Converter(this.ConvertMultiChannelIvSweep),
                new PrimitiveTestSetupConverter.Converter(this.ConvertIvListSweep),
                new PrimitiveTestSetupConverter.Converter(this.ConvertIvtSampling)
            };
        }

        /// <summary>
        /// Accepts three source types: the generic IvSweepTestSetup, the Ag415xC one and the
        /// AgE5270B one. They are checked in that order, and the first cast that succeeds decides
        /// which Convert overload runs.
        /// </summary>
        private PrimitiveTestSetup ConvertIvSweep(PrimitiveTestSetup target)
        {
            IvSweepTestSetup ivsweep = target as IvSweepTestSetup;

            // The `as` cast yields null for any other type, and also for a null target, so a null
            // target falls through every check and ends in the null return below.
            if (ivsweep != null)
                return (this.Convert(ivsweep));

            Ag415xC.IvSweepTestSetup ag415xC_ivsweep = target as Ag415xC.IvSweepTestSetup;

            if (ag415xC_ivsweep != null)
                return (this.Convert(ag415xC_ivsweep));

            AgE5270B.IvSweepTestSetup agE5270B_ivsweep = target as AgE5270B.IvSweepTestSetup;

            if (agE5270B_ivsweep != null)
                return (this.Convert(agE5270B_ivsweep));

            // Null marks the setup as not handled by this dispatcher rather than as a failure; no
            // exception is raised for an unsupported type.
            return null;
        }

        /// <summary>
        /// Sources here are the generic multi-channel setup and the AgE5270B one; no Ag415xC
        /// multi-channel type is checked.
        /// </summary>
        private PrimitiveTestSetup ConvertMultiChannelIvSweep(PrimitiveTestSetup target)
        {
            MultiChannelIvSweepTestSetup multiapp_ivsweep = target as MultiChannelIvSweepTestSetup;
            if (multiapp_ivsweep != null)
                return (this.Convert(multiapp_ivsweep));

            AgE5270B.MultiChannelIvSweepTestSetup agE5270B_ivsweep = target as AgE5270B.MultiChannelIvSweepTestSetup;
            if (agE5270B_ivsweep != null)
                return (this.Convert(agE5270B_ivsweep));

            return null;
        }

        /// <summary>
        /// List sweeps follow the same pattern: the generic type first, then AgE5270B. The result
        /// is an AgB2900A.IvListSweepTestSetup or null.
        /// </summary>
        private PrimitiveTestSetup ConvertIvListSweep(PrimitiveTestSetup target)
        {
            IvListSweepTestSetup ivlistsweep = target as IvListSweepTestSetup;

            if (ivlistsweep != null)
                return(this.Convert(ivlistsweep));

            AgE5270B.IvListSweepTestSetup agE5270B_ivlistsweep = target as AgE5270B.IvListSweepTestSetup;

            if (agE5270B_ivlistsweep != null)
                return (this.Convert(agE5270B_ivlistsweep));

            return null;
        }

        /// <summary>
        /// Time-domain sampling is accepted from the generic IvtSamplingTestSetup and the Ag415xC
        /// one; unlike the IV sweep dispatcher, no AgE5270B source is checked.
        /// </summary>
        private PrimitiveTestSetup ConvertIvtSampling(PrimitiveTestSetup target)
        {
            IvtSamplingTestSetup ivtSampling = target as IvtSamplingTestSetup;

            if (ivtSampling != null)
                return (this.Convert(ivtSampling));

            Ag415xC.IvtSamplingTestSetup ag415xC_ivtSampling = target as Ag415xC.IvtSamplingTestSetup;

            if (ag415xC_ivtSampling != null)
                return (this.Convert(ag415xC_ivtSampling));

            return null;
        }

        //  SMU IV Sweep
        private AgB2900A.IvSweepTestSetup Convert(IvSweepTestSetup target)
        {
            // Export runs before the try block, so an exception from Export is not wrapped and
            // reaches the caller as thrown. The catch blocks read setup.Title, which depends on
            // Export having assigned setup.
            Transport.TestSetup setup;
            target.Export(out setup);
            // A new AgB2900A object is created on every call rather than reused, so repeated
            // conversions never hand back the same instance.
            AgB2900A.IvSweepTestSetup converted = new AgB2900A.IvSweepTestSetup();
            try
            {
                // Import is the step where the AgB2900A model can reject values carried over from
                // the source model; its failures are what the two catch blocks translate.
                converted.Import(setup);
            }
            catch (NlsException nlse)
            {
                // The NlsException is kept as the inner exception. model is the base-class field
                // passed to the constructor, and setup.Title identifies which setup failed.
                throw new TestSetupConversionFailureException(model, setup.Title, nlse);
            }
            catch (SystemException se)
            {
                // SystemException covers runtime failures such as ArgumentException or
                // InvalidCastException raised during Import. Exceptions outside these two catch
                // types propagate unchanged.
                throw new TestSetupConversionFailureException(model, setup.Title, se);
            }
            // Reached only when Import finished without throwing.
            return converted;
        }

        /// <summary>
        /// Uses the same export-and-import round trip as the generic overload; only the parameter
        /// type differs, which lets overload resolution pick this method for the Ag415xC branch of
        /// ConvertIvSweep.
        /// </summary>
        private AgB2900A.IvSweepTestSetup Convert(Ag415xC.IvSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvSweepTestSetup converted = new AgB2900A.IvSweepTestSetup();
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
        /// Serves the AgE5270B branch; it returns the same AgB2900A.IvSweepTestSetup type as the
        /// other two IV sweep overloads.
        /// </summary>
        private AgB2900A.IvSweepTestSetup Convert(AgE5270B.IvSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvSweepTestSetup converted = new AgB2900A.IvSweepTestSetup();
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
        private AgB2900A.IvListSweepTestSetup Convert(IvListSweepTestSetup target)
        {
            // List sweeps go through the same steps into an AgB2900A.IvListSweepTestSetup, and a
            // failure here is reported with the same exception type as for IV sweeps.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvListSweepTestSetup converted = new AgB2900A.IvListSweepTestSetup();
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
        /// Called from the AgE5270B branch of ConvertIvListSweep.
        /// </summary>
        private AgB2900A.IvListSweepTestSetup Convert(AgE5270B.IvListSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvListSweepTestSetup converted = new AgB2900A.IvListSweepTestSetup();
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
        private AgB2900A.MultiChannelIvSweepTestSetup Convert(MultiChannelIvSweepTestSetup target)
        {
            // Multi-channel sweeps are converted the same way, into an
            // AgB2900A.MultiChannelIvSweepTestSetup.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.MultiChannelIvSweepTestSetup converted = new AgB2900A.MultiChannelIvSweepTestSetup();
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
        /// Reached only from the AgE5270B branch of ConvertMultiChannelIvSweep.
        /// </summary>
        private AgB2900A.MultiChannelIvSweepTestSetup Convert(AgE5270B.MultiChannelIvSweepTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.MultiChannelIvSweepTestSetup converted = new AgB2900A.MultiChannelIvSweepTestSetup();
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

        //  Time domain SMU measurement
        private AgB2900A.IvtSamplingTestSetup Convert(IvtSamplingTestSetup target)
        {
            // Time-domain sampling setups become AgB2900A.IvtSamplingTestSetup objects through the
            // same Export and Import pair.
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvtSamplingTestSetup converted = new AgB2900A.IvtSamplingTestSetup();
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
        /// Handles the Ag415xC sampling source; errors are wrapped exactly as in the generic
        /// sampling overload.
        /// </summary>
        private AgB2900A.IvtSamplingTestSetup Convert(Ag415xC.IvtSamplingTestSetup target)
        {
            Transport.TestSetup setup;
            target.Export(out setup);
            AgB2900A.IvtSamplingTestSetup converted = new AgB2900A.IvtSamplingTestSetup();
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
