/*
 * Keeps process-wide static state that selects which instrument family the test bench works with.
 * That state covers the primitive and tracer test catalogs, the plugin provider groups, the
 * resource qualifier sets and the setup converters. The static constructor presets the B1500A
 * family. SwitchSetupContext picks a preset by comparing the given context by reference with four
 * GlobalContext singletons, then registers callbacks with ExternalContext, TestSetupProvider,
 * TestSetupPlugin and the 415xC and B2900A translator-set queries. The public Create methods and
 * the private callbacks read the static fields when they are called, so they follow the most
 * recent preset. The nested provider classes are small factories that return a fresh catalog or
 * plugin group on each call.
 */
using System;

using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.Ag415xC;
using Agilent.B1500.Test.Methods.PrimitiveTest.AgB2900A;
using Agilent.B1500.Test.Methods.PrimitiveTest.AgE5270B;
using Agilent.B1500.Test.Methods.TracerTest.AgE5270B;
using Agilent.B1500.Test.Methods.TracerTest.AgB2900A;
using Agilent.B1500.Test.Methods;
using ResourceAllocationQuery = Agilent.B1500.Test.Methods.ApplicationTest.ExternalContext.ResourceAllocationQuery;
using ResourceQualifiersQuery = Agilent.B1500.Test.Methods.ApplicationTest.ExternalContext.ResourceQualifiersQuery;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.AgB1500;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using DefaultParameterTranslatorSet=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.DefaultParameterTranslatorSet;
using Setup=Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup;
using Agilent.B1500.Test.Methods.TracerTest.AgB1500;

namespace Agilent.B1500.Test.Bench
{
    public class TestSetupContext
    {
        /// <summary>
        /// Runs once, before the first use of any static member. It only fills the fields for
        /// B1500A; none of the callbacks are registered until SwitchSetupContext is called.
        /// </summary>
        static TestSetupContext()
        {
            PresetForAgB1500A();
        }

        public static void SwitchSetupContext(ISetupContext context)
        {
            Throw.ForNull(context);
            // The context is matched by object identity, not equality, so only the GlobalContext
            // instances themselves are recognised.
            if (object.ReferenceEquals(context, Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext))
            {
                string model = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext.Configuration.MainFrame.Model;
                // The B1500A context covers several mainframes. For example, "B1506A" goes to
                // PresetForAgB1505A, which loads the B1505A catalogs but builds the B1500A
                // converters with "B1506A" as their model name.
                switch (model)
                {
                    case "B1500A":
                        PresetForAgB1500A();
                        break;
                    case "B1505A":
                    case "B1506A":
                    case "B1507A":
                        PresetForAgB1505A(model);
                        break;
                    default:
                        // The throw comes before any preset runs, so an unknown model leaves every
                        // static field and registration as it was.
                        throw new InvalidOperationException(string.Format("Unknown model: {0}", model));
                }
            }
            else if (object.ReferenceEquals(context, Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup.GlobalContext))
            {
                PresetForAg415x();
            }
            else if (object.ReferenceEquals(context, Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.Setup.GlobalContext))
            {
                PresetForAgE5270B();
            }
            else if (object.ReferenceEquals(context, Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext))
            {
                PresetForAgB2900A();
            }
            else
            {
                // A context that matches none of the four singletons is rejected here, also before
                // any state changes.
                throw new ArgumentException();
            }

            // These three callbacks are static methods that read qualifierSetProvider and
            // spaContext each time they are invoked, so they keep following later presets.
            ExternalContext.SetFullQualifiersQuery(new ResourceQualifiersQuery(CreateFullQualifiers));
            ExternalContext.SetNativeQualifiersQuery(new ResourceQualifiersQuery(CreateNativeQualifiers));
            ExternalContext.SetEquivalentResourceQuery(new ResourceAllocationQuery(AllocateEquivalent));

            // These delegates are bound to the converter instance that exists now. This is why the
            // preset must run first, and why a later switch has to register them again.
            TestSetupProvider.SetTestSetupConverter(new TestSetupProvider.TestSetupConverter(converter.Convert));
            TestSetupPlugin.SetTestSetupConverter(new TestSetupPlugin.TestSetupConverter(converter.Convert));
            // The 415xC preset sets tracerTestConverter to null. In that case the tracer
            // converters are not replaced here.
            if (tracerTestConverter != null)
            {
                TestSetupProvider.SetTracerTestSetupConverter(new TestSetupProvider.TestSetupConverter(tracerTestConverter.Convert));
                TestSetupPlugin.SetTracerTestSetupConverter(new TestSetupPlugin.TestSetupConverter(tracerTestConverter.Convert));
            }

            // Both translator queries are registered on every switch whatever the chosen context;
            // the model string each query receives decides which translator set it gets.
            Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup.SetTranslatorSetQuery(new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup.TranslatorSetQuery(CreateTranslatorsFor415xC));
            Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.SetTranslatorSetQuery(new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.TranslatorSetQuery(CreateTranslatorsForB2900A));
        }

        public static string GetMainFrameModelName()
        {
            // For B1500A this is the hard-coded "B1500A". For the B1505A branch and the other
            // families it is the model read from configuration at the last switch.
            return modelName;
        }

        public static PrimitiveTestCatalog CreatePrimitiveTestCatalog()
        {
            // Each call returns a new catalog from the provider of the current preset.
            return primCatalog.Create();
        }

        public static Agilent.B1500.Test.Methods.PrimitiveTest.PrimitiveTestPluginProviderGroup CreatePluginProviderGroup(string name)
        {
            return primPluginProvider.Create(name);
        }

        public static Agilent.B1500.Test.Methods.TracerTest.TracerTestCatalog CreateTracerTestCatalog()
        {
            return tracerCatalog.Create();
        }

        private static void PresetForAgB1500A()
        {
            // Set as the field that AllocateEquivalent searches for resource descriptors.
            spaContext = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext;
            modelName = "B1500A";
            primCatalog = new AgB1500APrimitiveTestCatalogProvider();
            tracerCatalog = new AgB1500ATracerTestCatalogProvider();
            primPluginProvider = new AgB1500APrimitiveTestPluginProviderGroupProvider();
            qualifierSetProvider = new AgB1500AResourceQualifierSetProvider();
            converter = new AgB1500APrimitiveTestSetupConverter(modelName);
            tracerTestConverter = new AgB1500ATracerTestSetupConverter(modelName);
        }

        /// <summary>
        /// Shared by B1505A, B1506A and B1507A. The model is passed in so that modelName and both
        /// converters carry the exact mainframe name.
        /// </summary>
        private static void PresetForAgB1505A(string model)
        {
            spaContext = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext;
            modelName = model;
            primCatalog = new AgB1505APrimitiveTestCatalogProvider();
            tracerCatalog = new AgB1505ATracerTestCatalogProvider();
            primPluginProvider = new AgB1505APrimitiveTestPluginProviderGroupProvider();
            qualifierSetProvider = new AgB1505AResourceQualifierSetProvider();
            converter = new AgB1500APrimitiveTestSetupConverter(modelName);
            tracerTestConverter = new AgB1500ATracerTestSetupConverter(modelName);
        }

        private static void PresetForAg415x()
        {
            spaContext = Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup.GlobalContext;
            modelName = Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.Setup.GlobalContext.Configuration.MainFrame.Model;
            primCatalog = new Ag415xCPrimitiveTestCatalogProvider();
            primPluginProvider = new Ag415xCPrimitiveTestPluginProviderGroupProvider();
            qualifierSetProvider = new Ag415xCResourceQualifierSetProvider();
            converter = new Ag415xCPrimitiveTestSetupConverter(modelName);
            // This family has no tracer converter, and tracerCatalog is not assigned here.
            tracerTestConverter = null;
        }

        private static void PresetForAgE5270B()
        {
            spaContext = Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.Setup.GlobalContext;
            modelName = Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.Setup.GlobalContext.Configuration.MainFrame.Model;
            primCatalog = new AgE5270BPrimitiveTestCatalogProvider();
            tracerCatalog = new AgE5270BTracerTestCatalogProvider();
            primPluginProvider = new AgE5270BPrimitiveTestPluginProviderGroupProvider();
            qualifierSetProvider = new AgE5270BResourceQualifierSetProvider();
            converter = new AgE5270BPrimitiveTestSetupConverter(modelName);
            tracerTestConverter = new AgE5270BTracerTestSetupConverter(modelName);
        }

        private static void PresetForAgB2900A()
        {
            spaContext = Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext;
            modelName = Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext.Configuration.MainFrame.Model;
            primCatalog = new AgB2900APrimitiveTestCatalogProvider();
            tracerCatalog = new AgB2900ATracerTestCatalogProvider();
            primPluginProvider = new AgB2900APrimitiveTestPluginProviderGroupProvider();
            qualifierSetProvider = new AgB2900AResourceQualifierSetProvider();
            converter = new AgB2900APrimitiveTestSetupConverter(modelName);
            tracerTestConverter = new AgB2900ATracerTestSetupConverter(modelName);
        }

        private static ResourceQualifierSet CreateNativeQualifiers()
        {
            return qualifierSetProvider.CreateNativeQualifiers();
        }

        private static ResourceQualifierSet CreateFullQualifiers()
        {
            return qualifierSetProvider.CreateFullQualifiers();
        }

        private static ResourceDescriptor AllocateEquivalent(ResourceQualifier qualifier, ResourceDescriptor resource)
        {
            // Both arguments must be non-null, but qualifier is only checked and plays no part in
            // the search.
            Throw.ForNullArgs(qualifier, resource);
            // Scans the descriptors of the current spaContext in order and returns the first
            // stored descriptor that Equals the given resource, so with duplicates the earliest
            // one wins. If nothing matches, the result is null.
            ResourceDescriptorSet descriptors = spaContext.GetResourceDescriptors();
            for (int x = 0; x < descriptors.Count; x++)
            {
                if (descriptors[x].Equals(resource))
                {
                    return descriptors[x];
                }
            }
            return null;
        }

        /// <summary>
        /// An empty model or "B1500A" selects the translator set from B1500A parameters. Any other
        /// value, including null (null equals neither string), gets the 415xC default set.
        /// </summary>
        private static IParameterTranslatorSet CreateTranslatorsFor415xC(string model)
        {
            if (model == string.Empty)
            {
                return new Ag415xCFromB1500AParameterTranslatorSet();
            }
            else if (model == "B1500A")
            {
                return new Ag415xCFromB1500AParameterTranslatorSet();
            }
            else
            {
                return new Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.DefaultParameterTranslatorSet();
            }
        }

        /// <summary>
        /// Same rule as for 415xC: an empty model or "B1500A" selects the translator set from
        /// B1500A parameters, and anything else gets the B2900A default set.
        /// </summary>
        private static IParameterTranslatorSet CreateTranslatorsForB2900A(string model)
        {
            if (model == string.Empty)
            {
                return new AgB2900AFromB1500AParameterTranslatorSet();
            }
            else if (model == "B1500A")
            {
                return new AgB2900AFromB1500AParameterTranslatorSet();
            }
            else
            {
                return new Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.DefaultParameterTranslatorSet();
            }
        }

        /// <summary>
        /// Factory base whose subclass is chosen by the preset; CreatePrimitiveTestCatalog calls it
        /// so each call gets a new catalog of the active family.
        /// </summary>
        private abstract class PrimitiveTestCatalogProvider
        {
            public abstract PrimitiveTestCatalog Create();
        }

        private class AgB1500APrimitiveTestCatalogProvider : PrimitiveTestCatalogProvider
        {
            public override PrimitiveTestCatalog Create()
            {
                return new AgB1500APrimitiveTestCatalog();
            }
        }

        private class AgB1505APrimitiveTestCatalogProvider : PrimitiveTestCatalogProvider
        {
            public override PrimitiveTestCatalog Create()
            {
                return new AgB1505APrimitiveTestCatalog();
            }
        }

        private class Ag415xCPrimitiveTestCatalogProvider : PrimitiveTestCatalogProvider
        {
            public override PrimitiveTestCatalog Create()
            {
                return new Ag415xCPrimitiveTestCatalog();
            }
        }

        private class AgE5270BPrimitiveTestCatalogProvider : PrimitiveTestCatalogProvider
        {
            public override PrimitiveTestCatalog Create()
            {
                return new AgE5270BPrimitiveTestCatalog();
            }
        }

        private class AgB2900APrimitiveTestCatalogProvider : PrimitiveTestCatalogProvider
        {
            public override PrimitiveTestCatalog Create()
            {
                return new AgB2900APrimitiveTestCatalog();
            }
        }

        /// <summary>
        /// Tracer counterpart of the factory above. It has no 415xC subclass, matching that
        /// family's lack of a tracer converter.
        /// </summary>
        private abstract class TracerTestCatalogProvider
        {
            public abstract TracerTestCatalog Create();
        }

        private class AgB1500ATracerTestCatalogProvider : TracerTestCatalogProvider
        {
            public override TracerTestCatalog Create()
            {
                return new AgB1500ATracerTestCatalog();
            }
        }

        private class AgB1505ATracerTestCatalogProvider : TracerTestCatalogProvider
        {
            public override TracerTestCatalog Create()
            {
                return new AgB1505ATracerTestCatalog();
            }
        }

        private class AgE5270BTracerTestCatalogProvider : TracerTestCatalogProvider
        {
            public override TracerTestCatalog Create()
            {
                return new AgE5270BTracerTestCatalog();
            }
        }

        private class AgB2900ATracerTestCatalogProvider : TracerTestCatalogProvider
        {
            public override TracerTestCatalog Create()
            {
                return new AgB2900ATracerTestCatalog();
            }
        }

        /// <summary>
        /// Factory for named plugin provider groups; the name given to CreatePluginProviderGroup is
        /// passed through unchanged.
        /// </summary>
        private abstract class PrimitiveTestPluginProviderGroupProvider
        {
            public abstract PrimitiveTestPluginProviderGroup Create(string name);
        }

        private class AgB1500APrimitiveTestPluginProviderGroupProvider : PrimitiveTestPluginProviderGroupProvider
        {
            public override PrimitiveTestPluginProviderGroup Create(string name)
            {
                return new AgB1500APrimitiveTestPluginProviderGroup(name);
            }
        }

        private class AgB1505APrimitiveTestPluginProviderGroupProvider : PrimitiveTestPluginProviderGroupProvider
        {
            public override PrimitiveTestPluginProviderGroup Create(string name)
            {
                return new AgB1505APrimitiveTestPluginProviderGroup(name);
            }
        }

        private class Ag415xCPrimitiveTestPluginProviderGroupProvider : PrimitiveTestPluginProviderGroupProvider
        {
            public override PrimitiveTestPluginProviderGroup Create(string name)
            {
                return new Ag415xCPrimitiveTestPluginProviderGroup(name);
            }
        }

        private class AgE5270BPrimitiveTestPluginProviderGroupProvider : PrimitiveTestPluginProviderGroupProvider
        {
            public override PrimitiveTestPluginProviderGroup Create(string name)
            {
                return new AgE5270BPrimitiveTestPluginProviderGroup(name);
            }
        }

        private class AgB2900APrimitiveTestPluginProviderGroupProvider : PrimitiveTestPluginProviderGroupProvider
        {
            public override PrimitiveTestPluginProviderGroup Create(string name)
            {
                return new AgB2900APrimitiveTestPluginProviderGroup(name);
            }
        }

        /// <summary>
        /// The active context; AllocateEquivalent reads its resource descriptors.
        /// </summary>
        private static ISetupContext spaContext;
        /// <summary>
        /// Returned by GetMainFrameModelName and passed to the converters when they are built.
        /// </summary>
        private static string modelName;
        private static PrimitiveTestCatalogProvider primCatalog;
        private static TracerTestCatalogProvider tracerCatalog;
        private static PrimitiveTestPluginProviderGroupProvider primPluginProvider;
        /// <summary>
        /// Reached only through CreateNativeQualifiers and CreateFullQualifiers, which
        /// ExternalContext calls back.
        /// </summary>
        private static ResourceQualifierSetProvider qualifierSetProvider;
        /// <summary>
        /// The primitive setup converter; its Convert method is bound into TestSetupProvider and
        /// TestSetupPlugin by SwitchSetupContext.
        /// </summary>
        private static PrimitiveTestSetupConverter converter;
        /// <summary>
        /// Null for the 415xC family; SwitchSetupContext tests for null before registering it.
        /// </summary>
        private static TracerTestSetupConverter tracerTestConverter;
    }
}
