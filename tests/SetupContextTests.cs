using System;
using System.Linq;
using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Instrumentation.Configuration.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.TracerTest;
using Xunit;
using B1500Si = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives.ServiceInterface;
using B2900Si = Agilent.B1500.Instrumentation.Models.AgB2900A.Primitives.ServiceInterface;
using E5270Si = Agilent.B1500.Instrumentation.Models.AgE5270B.Primitives.ServiceInterface;
using Ag415xSi = Agilent.B1500.Instrumentation.Models.Ag415xC.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Bench.Tests
{
    /// <summary>
    /// Jobs 19 and 20: the setup context switched by model (catalogs, plug-in group, qualifier
    /// sets) and the program plug-ins preset on a procedure.
    /// </summary>
    public class SetupContextTests : BenchFixture
    {
        public override void Dispose()
        {
            // The model is reset before the base fixture disposes and the context is switched back
            // after it, so the next test begins on the B1500A model with the global context,
            // whatever this one switched to.
            StandIn.Model = SpaModel.Agb1500;
            base.Dispose();
            TestSetupContext.SwitchSetupContext(GlobalContext.Context);
        }

        [Fact]
        public void BenchOpenedOnEachModelUsesThatModelsCatalogsPluginsAndQualifiers()
        {
            // Each row gives the model, its name, the first classic setup type and catalog size,
            // the tracer setup type, the prefix of the classic group's type name, a qualifier
            // native to the model and one that is not; for example the B1506A uses the AgB1505A
            // group and has 6 classic tests, and the 4156C row passes null to skip the tracer
            // check.
            AssertContext(SpaModel.AgB2900A, "B2900A", typeof(Methods.PrimitiveTest.AgB2900A.IvSweepTestSetup), 5,
                typeof(Methods.TracerTest.AgB2900A.IvTracerTestSetup), "AgB2900A", new B2900Si.Hp2910SmuQualifier(), new B1500Si.HcSmuQualifier());
            AssertContext(SpaModel.AgE5270B, "E5270B", typeof(Methods.PrimitiveTest.AgE5270B.IvSweepTestSetup), 4,
                typeof(Methods.TracerTest.AgE5270B.IvTracerTestSetup), "AgE5270B", new E5270Si.AsHrSmuQualifier(), new Ag415xSi.VsuQualifier());
            AssertContext(SpaModel.Ag415xC, "4156C", typeof(Methods.PrimitiveTest.Ag415xC.IvSweepTestSetup), 3,
                null, "Ag415xC", new Ag415xSi.VsuQualifier(), new B1500Si.HcSmuQualifier());
            AssertContext(SpaModel.B1506A, "B1506A", typeof(IvSweepTestSetup), 6,
                typeof(IvTracerTestSetup), "AgB1505A", new B1500Si.HcSmuQualifier(), new B1500Si.WgfmuQualifier());
            AssertContext(SpaModel.Agb1500, "B1500A", typeof(IvSweepTestSetup), 8,
                typeof(IvTracerTestSetup), "AgB1500A", new B1500Si.WgfmuQualifier(), new B1500Si.HcSmuQualifier());
        }

        [Fact]
        public void UnknownContextIsRejectedAndLeavesTheSelection()
        {
            // Same model name and descriptor factory as the B1500A context, but a new instance,
            // and only known contexts are accepted.
            var lookalike = new SetupContext(() => "B1500A", i => B1500Si.SmuDescriptor.Parse("SMU" + i));
            Assert.Throws<ArgumentException>(() => TestSetupContext.SwitchSetupContext(lookalike));
            Assert.Throws<ArgumentNullException>(() => TestSetupContext.SwitchSetupContext(null));

            // The B1500A context with a mainframe it does not know.
            StandIn.Model = SpaModel.Ag415xC;
            Assert.Throws<InvalidOperationException>(() => TestSetupContext.SwitchSetupContext(Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext));
            // After the refused switches the earlier selection still answers: B1500A, its 8
            // classic tests and its WGFMU qualifier.
            Assert.Equal("B1500A", TestSetupContext.GetMainFrameModelName());
            Assert.Equal(8, TestSetupContext.CreatePrimitiveTestCatalog().Count);
            Assert.Contains(new B1500Si.WgfmuQualifier(), ExternalContext.NativeQualifiersQuery());
        }

        [Fact]
        public void EquivalentResourceIsTheSelectedContextsOwnDescriptorOrNone()
        {
            // The query maps a qualifier and a descriptor to the matching resource of the selected
            // context, or to null.
            ExternalContext.ResourceAllocationQuery query = ExternalContext.EquivalentResourceQuery;
            var smu = new B1500Si.SmuQualifier();
            // SMU2 resolves to the element at index 1 of the B1500A context's own resources, SMU9
            // to nothing, and a B2900A descriptor matches nothing in this context.
            Assert.Same(Instrumentation.Models.AgB1500A.Primitives.Setup.GlobalContext.Resources[1], query(smu, B1500Si.SmuDescriptor.Parse("SMU2")));
            Assert.Null(query(smu, B1500Si.SmuDescriptor.Parse("SMU9")));
            Assert.Null(query(smu, B2900Si.SmuDescriptor.Parse("SMU2")));
            // A null qualifier is an argument error, not a null answer.
            Assert.Throws<ArgumentNullException>(() => query(null, B1500Si.SmuDescriptor.Parse("SMU2")));

            TestSetupContext.SwitchSetupContext(Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext);
            // The query is fetched again after the switch, and now only B2900A descriptors
            // resolve.
            query = ExternalContext.EquivalentResourceQuery;
            Assert.Same(Instrumentation.Models.AgB2900A.Primitives.Setup.GlobalContext.Resources[1], query(smu, B2900Si.SmuDescriptor.Parse("SMU2")));
            Assert.Null(query(smu, B1500Si.SmuDescriptor.Parse("SMU2")));
        }

        [Fact]
        public void NewDefinitionGetsTheBuiltinSetAndTheFiveGroups()
        {
            ProgramSequence procedure = Bench.Fixtures.ApplicationTest.CreateDefinition().Procedure;

            // A fresh definition's procedure holds just one provider set, which is also its
            // built-in set.
            ProgramComponentProviderSet builtin = Assert.Single(procedure.ProgramComponentProviderSets);
            Assert.Same(builtin, procedure.BuiltinProgramComponentProviderSet);
            Assert.Equal("Program Component", builtin.Category);
            Assert.Equal("Program Component", builtin.KeywordPrefix);
            // The five groups come in this order, so the tests address them by index: 1 is
            // Analysis, 2 Classic Test, 3 Miscellaneous.
            Assert.Equal(new[] { "Application Test", "Analysis", "Classic Test", "Miscellaneous", "My Favorite Setup" },
                procedure.ProgramComponentProviderGroupSet.Select(g => g.Name));
            Assert.NotNull(procedure.ProgramComponentProviderGroupSet[1].GetProgramComponentProvider("Analysis:AutoAnalysis"));
            Assert.NotNull(procedure.ProgramComponentProviderGroupSet[2].GetProgramComponentProvider("Classic Test:IvSweepTestSetup"));
            Assert.NotNull(procedure.ProgramComponentProviderGroupSet[3].GetProgramComponentProvider("Miscellaneous:GpibInterface"));
            // No group answers for an unknown keyword; each returns null.
            Assert.All(procedure.ProgramComponentProviderGroupSet, g => Assert.Null(g.GetProgramComponentProvider("Analysis:Unknown")));
        }

        [Fact]
        public void GroupsFindEachProviderOnlyByItsExactPrefixedKeyword()
        {
            ProgramSequence procedure = Bench.Fixtures.ApplicationTest.CreateDefinition().Procedure;
            var analysis = (IDefaultProgramComponentProviderGroup)procedure.ProgramComponentProviderGroupSet[1];
            var miscs = (IDefaultProgramComponentProviderGroup)procedure.ProgramComponentProviderGroupSet[3];

            // GetProviderList keeps a fixed order, and every keyword carries its group name and a
            // colon as prefix.
            Assert.Equal(new[] { "Analysis:AutoAnalysis", "Analysis:DataSetup", "Analysis:OperationControl" },
                analysis.GetProviderList().Select(p => p.Keyword));
            Assert.Equal(new[] { "Miscellaneous:GpibInterface", "Miscellaneous:MessageboxInterface", "Miscellaneous:CommandInterface", "Miscellaneous:DataControl" },
                miscs.GetProviderList().Select(p => p.Keyword));
            foreach (IDefaultProgramComponentProviderGroup group in new[] { analysis, miscs })
            {
                foreach (IProgramComponentProvider provider in group.GetProviderList())
                {
                    Assert.Same(provider, group.GetProgramComponentProvider(provider.Keyword));
                    Assert.True(group.HasProgramComponentProvider(provider.Keyword));
                    Assert.True(group.HasProgramComponentProvider(new Component(provider.Keyword)));
                    // Lookup is exact: the bare keyword body without its prefix, or the keyword in
                    // upper case, is not found, while a component carrying the full keyword is.
                    Assert.False(group.HasProgramComponentProvider(ProgramComponentProvider.GetKeywordBody(provider.Keyword)));
                    Assert.False(group.HasProgramComponentProvider(provider.Keyword.ToUpperInvariant()));
                }
                // Unknown keywords fail both by component and by name, in both groups.
                Assert.False(group.HasProgramComponentProvider(new Component("Analysis:Unknown")));
                Assert.Null(group.GetProgramComponentProvider("Miscellaneous:Unknown"));
            }
        }

        [Fact]
        public void PresettingAgainReplacesEarlierProviderSets()
        {
            var procedure = new ProgramSequence();
            // A set named Old is added before presetting to show whether presetting keeps it.
            procedure.ProgramComponentProviderSets.Add(new ProgramComponentProviderSet("Old", "Old", PluginSetType.DefaultProgramComponentProvider));
            var controller = new PluginController(ApplicationTestManager.Catalog);

            // PresetPlugins returns the procedure it was given; calling it a second time must
            // neither keep Old nor add a second built-in set.
            Assert.Same(procedure, controller.PresetPlugins(procedure));
            controller.PresetPlugins(procedure);

            Assert.Same(procedure.BuiltinProgramComponentProviderSet, Assert.Single(procedure.ProgramComponentProviderSets));
        }

        private void AssertContext(SpaModel model, string name, Type classic, int classics, Type tracer, string family,
            ResourceQualifier nativeQualifier, ResourceQualifier foreignQualifier)
        {
            // The bench is closed and reopened around the model change, so the new bench is built
            // for that model.
            Provider.CloseTestBench();
            StandIn.Model = model;
            Bench = (TestBench)Provider.CreateTestBench();

            Assert.Equal(name, TestSetupContext.GetMainFrameModelName());
            PrimitiveTestCatalog catalog = Bench.Fixtures.PrimitiveTest.Catalog;
            Assert.Equal(classics, catalog.Count);
            // The first catalog entry must create the model's own IV sweep setup.
            Assert.IsType(classic, catalog[0].CreateSetup());
            if (tracer != null)
            {
                Assert.IsType(tracer, ((ITracerTestSetupFixture)Bench.Fixtures.TracerTest).Setup);
            }
            // Index 2 is the Classic Test group, and its concrete type name is the family prefix
            // followed by PrimitiveTestPluginProviderGroup.
            IProgramComponentProviderGroup group = Bench.Fixtures.ApplicationTest.CreateDefinition().Procedure.ProgramComponentProviderGroupSet[2];
            Assert.Equal(family + "PrimitiveTestPluginProviderGroup", group.GetType().Name);

            ResourceQualifierSet natives = ExternalContext.NativeQualifiersQuery();
            ResourceQualifierSet fulls = ExternalContext.FullQualifiersQuery();
            // The native set starts with a VoidResourceQualifier and holds the model's own
            // qualifier; the foreign qualifier is missing from it but present in the full set.
            Assert.IsType<VoidResourceQualifier>(natives[0]);
            Assert.Contains(nativeQualifier, natives);
            Assert.DoesNotContain(foreignQualifier, natives);
            Assert.Contains(foreignQualifier, fulls);
        }

        /// <summary>
        /// A minimal component carrying only a provider keyword, used for the
        /// HasProgramComponentProvider overload that takes a component.
        /// </summary>
        private class Component : IProgramComponent
        {
            public Component(string keyword)
            {
                ProviderKeyword = keyword;
            }

            public string ProviderKeyword { get; private set; }
        }
    }
}
