/*
 * Converts a primitive test setup from one instrument family to another by exporting it to a
 * TestSetup and importing that into a newly created setup object of the target family. The
 * abstract base accepts any Methods.TestSetup and returns non-primitive setups unchanged. For a
 * primitive setup it runs the converter delegates supplied by the subclass in order, and the first
 * non-null result wins and receives the source's Profile. One subclass produces the unqualified
 * setup types from Ag415xC, AgB2900A and AgE5270B setups; the other produces Ag415xC setups.
 * Import failures are rethrown as TestSetupConversionFailureException carrying the model string
 * and the setup title.
 */
using System;
using Agilent.B1500.Nls;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using AgB2900ATestSetup = Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;
using AgE5270BTestSetup = Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B;
using Ag415xCTestSetup = Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;

namespace Agilent.B1500.Test.Bench
{
    /// <summary>
    /// Base for family-specific converters: subclasses supply only the ordered delegate list, while
    /// this class handles dispatch, the fallback to the unchanged input and the copying of Profile.
    /// </summary>
    public abstract class PrimitiveTestSetupConverter
    {
        #region Protected fields

        /// <summary>
        /// Model string passed into every TestSetupConversionFailureException; it is never null
        /// after construction.
        /// </summary>
        protected readonly string model;

        #endregion

        protected PrimitiveTestSetupConverter(string model)
        {
            // A null model becomes the empty string, so the exceptions built in the subclasses
            // always receive a non-null model.
            this.model = model ?? string.Empty;
        }

        #region Public methods

        /// <summary>
        /// Non-primitive inputs, and a null input (the as-cast yields null), are returned as the
        /// same reference without conversion.
        /// </summary>
        public Methods.TestSetup Convert(Methods.TestSetup setup)
        {
            PrimitiveTestSetup target = setup as PrimitiveTestSetup;

            if (target != null)
                return this.Convert(target);

            return setup;
        }

        #endregion

        #region Converters

        /// <summary>
        /// Returns either a newly built setup of another family or, when no delegate recognises the
        /// input, the same object that was passed in.
        /// </summary>
        private PrimitiveTestSetup Convert(PrimitiveTestSetup setup)
        {
            // The delegate array is rebuilt on every call; a subclass returning null here would
            // make the foreach throw NullReferenceException.
            Converter[] converters = this.CreateConverters();

            // Order matters: the first delegate returning non-null decides the result and the
            // remaining ones are not run.
            foreach (var convert in converters)
            {
                var newSetup = convert(setup);
                if (newSetup != null)
                {
                    // Import receives only the exported data, so the source Profile is assigned
                    // onto the new setup here before it is returned.
                    newSetup.Profile.Assign(setup.Profile);
                    return newSetup;
                }
            }

            // No delegate matched, so the caller gets its own instance back and can detect this
            // only by reference comparison.
            return setup;
        }

        /// <summary>
        /// Contract for each entry: return a converted setup, or null to mean that the input is not
        /// a type this delegate handles.
        /// </summary>
        protected delegate PrimitiveTestSetup Converter(PrimitiveTestSetup setup);

        protected abstract Converter[] CreateConverters();

        #endregion
    }

    /// <summary>
    /// Turns Ag415xC, AgB2900A and AgE5270B setups into the unqualified IvSweep,
    /// MultiChannelIvSweep, IvListSweep and IvtSampling setup types.
    /// </summary>
    public class AgB1500APrimitiveTestSetupConverter : PrimitiveTestSetupConverter
    {
        public AgB1500APrimitiveTestSetupConverter(string model)
            : base(model)
        { }

        protected override Converter[] CreateConverters()
        {
            // Each delegate covers one kind of test and checks each source family it supports.
            return new Converter[]{ 
                ConvertIvSweep, 
                ConvertMultiChannelIvSweep, 
                ConvertIvListSweep,
                ConvertIvtSampling };
        }

        #region Individual test setup converters

        /// <summary>
        /// Each as-cast selects, by its static type, the matching private Convert overload; a setup
        /// of another family or kind yields null so the base tries the next delegate.
        /// </summary>
        private PrimitiveTestSetup ConvertIvSweep(PrimitiveTestSetup target)
        {
            Ag415xCTestSetup.IvSweepTestSetup targetSetup1 = target as Ag415xCTestSetup.IvSweepTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgB2900ATestSetup.IvSweepTestSetup targetSetup2 = target as AgB2900ATestSetup.IvSweepTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            AgE5270BTestSetup.IvSweepTestSetup targetSetup3 = target as AgE5270BTestSetup.IvSweepTestSetup;
            if (targetSetup3 != null)
                return this.Convert(targetSetup3);

            return null;
        }

        /// <summary>
        /// Only AgB2900A and AgE5270B multi-channel sweeps are recognised; an Ag415xC multi-channel
        /// setup falls through to null.
        /// </summary>
        private PrimitiveTestSetup ConvertMultiChannelIvSweep(PrimitiveTestSetup target)
        {
            AgB2900ATestSetup.MultiChannelIvSweepTestSetup targetSetup1 = target as AgB2900ATestSetup.MultiChannelIvSweepTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgE5270BTestSetup.MultiChannelIvSweepTestSetup targetSetup2 = target as AgE5270BTestSetup.MultiChannelIvSweepTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            return null;
        }

        /// <summary>
        /// Handles list sweeps from AgB2900A and AgE5270B only.
        /// </summary>
        private PrimitiveTestSetup ConvertIvListSweep(PrimitiveTestSetup target)
        {
            AgB2900ATestSetup.IvListSweepTestSetup targetSetup1 = target as AgB2900ATestSetup.IvListSweepTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgE5270BTestSetup.IvListSweepTestSetup targetSetup2 = target as AgE5270BTestSetup.IvListSweepTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            return null;
        }

        /// <summary>
        /// Only Ag415xC and AgB2900A sampling setups are recognised, so an AgE5270B sampling setup
        /// is returned unchanged by the base Convert.
        /// </summary>
        private PrimitiveTestSetup ConvertIvtSampling(PrimitiveTestSetup target)
        {
            Ag415xCTestSetup.IvtSamplingTestSetup targetSetup1 = target as Ag415xCTestSetup.IvtSamplingTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgB2900ATestSetup.IvtSamplingTestSetup targetSetup2 = target as AgB2900ATestSetup.IvtSamplingTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            return null;
        }

        /// <summary>
        /// Common pattern for every overload below: export the source, create an empty target,
        /// import. Only Import is guarded, so any exception from Export propagates unwrapped.
        /// </summary>
        private IvSweepTestSetup Convert(Ag415xCTestSetup.IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvSweepTestSetup setup = new IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                // The exception records the model and the title of the exported setup, keeping the
                // inner exception for the cause.
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                // SystemException covers runtime errors such as argument, format or null-reference
                // failures inside Import; other exception types escape unwrapped.
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// Ag415xC sampling setup to unqualified IvtSamplingTestSetup, with the same export, import
        /// and wrapping steps.
        /// </summary>
        private IvtSamplingTestSetup Convert(Ag415xCTestSetup.IvtSamplingTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvtSamplingTestSetup setup = new IvtSamplingTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A sweep to unqualified IvSweepTestSetup.
        /// </summary>
        private IvSweepTestSetup Convert(AgB2900ATestSetup.IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvSweepTestSetup setup = new IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A list sweep to unqualified IvListSweepTestSetup.
        /// </summary>
        private IvListSweepTestSetup Convert(AgB2900ATestSetup.IvListSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvListSweepTestSetup setup = new IvListSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A multi-channel sweep to unqualified MultiChannelIvSweepTestSetup.
        /// </summary>
        private MultiChannelIvSweepTestSetup Convert(AgB2900ATestSetup.MultiChannelIvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            MultiChannelIvSweepTestSetup setup = new MultiChannelIvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A sampling setup to unqualified IvtSamplingTestSetup.
        /// </summary>
        private IvtSamplingTestSetup Convert(AgB2900ATestSetup.IvtSamplingTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvtSamplingTestSetup setup = new IvtSamplingTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgE5270B sweep to unqualified IvSweepTestSetup.
        /// </summary>
        private IvSweepTestSetup Convert(AgE5270BTestSetup.IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvSweepTestSetup setup = new IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgE5270B list sweep to unqualified IvListSweepTestSetup.
        /// </summary>
        private IvListSweepTestSetup Convert(AgE5270BTestSetup.IvListSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            IvListSweepTestSetup setup = new IvListSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgE5270B multi-channel sweep to unqualified MultiChannelIvSweepTestSetup.
        /// </summary>
        private MultiChannelIvSweepTestSetup Convert(AgE5270BTestSetup.MultiChannelIvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            MultiChannelIvSweepTestSetup setup = new MultiChannelIvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }

        #endregion
    }

    /// <summary>
    /// Converts the other families toward Ag415xC setups, covering only sweep and sampling tests.
    /// </summary>
    public class Ag415xCPrimitiveTestSetupConverter : PrimitiveTestSetupConverter
    {
        public Ag415xCPrimitiveTestSetupConverter(string model)
            : base(model)
        { }

        /// <summary>
        /// List-sweep and multi-channel setups match no delegate here, so the base returns them
        /// unchanged.
        /// </summary>
        protected override Converter[] CreateConverters()
        {
            return new Converter[]{ 
                ConvertIvSweep,
                ConvertIvtSampling
            };
        }

        #region Individual test setup converters

        /// <summary>
        /// The unqualified IvSweepTestSetup is tested first, then AgE5270B, then AgB2900A; the
        /// first successful cast decides which overload runs.
        /// </summary>
        private PrimitiveTestSetup ConvertIvSweep(PrimitiveTestSetup target)
        {
            IvSweepTestSetup targetSetup1 = target as IvSweepTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgE5270BTestSetup.IvSweepTestSetup targetSetup2 = target as AgE5270BTestSetup.IvSweepTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            AgB2900ATestSetup.IvSweepTestSetup targetSetup3 = target as AgB2900ATestSetup.IvSweepTestSetup;
            if (targetSetup3 != null)
                return this.Convert(targetSetup3);

            return null;
        }

        /// <summary>
        /// AgE5270B sampling setups are not tested for here and end up returned unchanged by the
        /// base Convert.
        /// </summary>
        private PrimitiveTestSetup ConvertIvtSampling(PrimitiveTestSetup target)
        {
            IvtSamplingTestSetup targetSetup1 = target as IvtSamplingTestSetup;
            if (targetSetup1 != null)
                return this.Convert(targetSetup1);

            AgB2900ATestSetup.IvtSamplingTestSetup targetSetup2 = target as AgB2900ATestSetup.IvtSamplingTestSetup;
            if (targetSetup2 != null)
                return this.Convert(targetSetup2);

            return null;
        }

        /// <summary>
        /// Unqualified sweep to Ag415xC sweep; as in every overload, only Import failures of type
        /// NlsException or SystemException are wrapped with the model and title.
        /// </summary>
        private Ag415xCTestSetup.IvSweepTestSetup Convert(IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            Ag415xCTestSetup.IvSweepTestSetup setup = new Ag415xCTestSetup.IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// Unqualified sampling setup to Ag415xC sampling setup.
        /// </summary>
        private Ag415xCTestSetup.IvtSamplingTestSetup Convert(IvtSamplingTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            Ag415xCTestSetup.IvtSamplingTestSetup setup = new Ag415xCTestSetup.IvtSamplingTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgE5270B sweep to Ag415xC sweep.
        /// </summary>
        private Ag415xCTestSetup.IvSweepTestSetup Convert(AgE5270BTestSetup.IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            Ag415xCTestSetup.IvSweepTestSetup setup = new Ag415xCTestSetup.IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A sweep to Ag415xC sweep.
        /// </summary>
        private Ag415xCTestSetup.IvSweepTestSetup Convert(AgB2900ATestSetup.IvSweepTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            Ag415xCTestSetup.IvSweepTestSetup setup = new Ag415xCTestSetup.IvSweepTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }
        /// <summary>
        /// AgB2900A sampling setup to Ag415xC sampling setup; the base then assigns the source
        /// Profile onto the result.
        /// </summary>
        private Ag415xCTestSetup.IvtSamplingTestSetup Convert(AgB2900ATestSetup.IvtSamplingTestSetup target)
        {
            TestSetup exported;
            target.Export(out exported);

            Ag415xCTestSetup.IvtSamplingTestSetup setup = new Ag415xCTestSetup.IvtSamplingTestSetup();
            try
            {
                setup.Import(exported);
            }
            catch (NlsException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }
            catch (SystemException e)
            {
                throw new TestSetupConversionFailureException(model, exported.Title, e);
            }

            return setup;
        }

        #endregion
    }
}
