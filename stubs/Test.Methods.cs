// Stand-in for the host program's test-method library: plain setups that run synchronously and carry a title and parameters.
using System;
using System.Collections.Generic;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;

namespace Agilent.B1500.Test.Methods
{
    public interface ITestSetup
    {
    }

    public class TestDataStream
    {
    }

    public class TestSetupProfile
    {
        public virtual string Name { get; set; }

        public void Assign(TestSetupProfile profile)
        {
            Name = profile.Name;
        }
    }

    public abstract class TestSetup : ITestSetup
    {
        private readonly TestSetupProfile profile;
        private AnalysisSuite analysis;
        private bool aborted;

        protected TestSetup() : this(new TestSetupProfile())
        {
        }

        protected TestSetup(TestSetupProfile profile)
        {
            this.profile = profile;
            if (profile.Name == null)
            {
                profile.Name = GetType().Name.Replace("TestSetup", "");
            }
            Parameters = new Dictionary<string, string>();
        }

        public delegate void DataEventHandler(TestSetup sender, DataEventArgs args);

        public event DataEventHandler DataReady;

        public event DataEventHandler DataSealed;

        public TestSetupProfile Profile
        {
            get { return profile; }
        }

        public string Title
        {
            get { return profile.Name; }
            set { profile.Name = value; }
        }

        public Dictionary<string, string> Parameters { get; private set; }

        public IScriptContext ScriptContext { get; private set; }

        public AnalysisSuiteSelector Output { get; private set; }

        public Func<IScriptContext> ExternalScriptContextQuery { get; private set; }

        public void Evaluate(IScriptContext context)
        {
            ScriptContext = context;
        }

        public void BindOutput(AnalysisSuiteSelector selector)
        {
            Output = selector;
        }

        public void SetExternalScriptContextQuery(Func<IScriptContext> query)
        {
            ExternalScriptContextQuery = query;
        }

        public bool Run()
        {
            // An abort counts only for the run it comes in, as an instrument ignores it while idle.
            aborted = false;
            analysis = AnalysisSuiteManager.CreateAnalysisSuite();
            analysis.Setup.Title = Title;
            Track(analysis);
            var args = new DataEventArgs(this, analysis);
            if (DataReady != null)
            {
                DataReady(this, args);
            }
            if (!aborted && DataSealed != null)
            {
                DataSealed(this, args);
            }
            return !aborted;
        }

        public void Abort()
        {
            aborted = true;
        }

        public bool IsBound(IAnalysisSuite suite)
        {
            return suite != null && (suite == analysis || (Output != null && suite == Output.Selected));
        }

        public void Restore(AnalysisSuite suite, TestDataStream stream)
        {
            analysis = suite;
        }

        public TestSetup PrepareForStoring()
        {
            Transport.TestSetup t;
            Export(out t);
            return SetupKind.Rebuild(t);
        }

        public void Export(out Transport.TestSetup setup)
        {
            setup = new Transport.TestSetup { SetupType = GetType().AssemblyQualifiedName, Title = Title };
            foreach (var p in Parameters)
            {
                setup.Parameters.Add(new Transport.TestParameter { Name = p.Key, Value = p.Value });
            }
        }

        public void Import(Transport.TestSetup setup)
        {
            Title = setup.Title;
            IParameterTranslatorSet translators = SetupKind.Translators(GetType().FullName, setup.SetupType);
            foreach (var p in setup.Parameters)
            {
                Parameters[p.Name] = translators == null ? p.Value : SetupKind.Translate(translators, p.Name, p.Value);
            }
        }

        internal AnalysisSuite LastAnalysis
        {
            get { return analysis; }
        }

        internal virtual void Track(AnalysisSuite suite)
        {
        }

        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(TestSetup setup, AnalysisSuite suite)
            {
                TestSetup = setup;
                AnalysisSuite = suite;
            }

            public TestSetup TestSetup { get; private set; }

            public AnalysisSuite AnalysisSuite { get; private set; }
        }
    }

    internal static class SetupKind
    {
        public static string Of(string typeName)
        {
            string name = typeName.Split(',')[0];
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        public static TestSetup Rebuild(Transport.TestSetup t)
        {
            var setup = (TestSetup)Activator.CreateInstance(Type.GetType(t.SetupType, true));
            setup.Import(t);
            return setup;
        }

        public static IParameterTranslatorSet Translators(string target, string source)
        {
            string family = Family(target);
            if (family == Family(source))
            {
                return null;
            }
            string model = Family(source) == "" ? "B1500A" : Family(source).Substring(2);
            if (family == "Ag415xC")
            {
                return Instrumentation.Models.Ag415xC.Primitives.Setup.QueryTranslatorSet(model);
            }
            if (family == "AgB2900A")
            {
                return Instrumentation.Models.AgB2900A.Primitives.Setup.QueryTranslatorSet(model);
            }
            return null;
        }

        public static string Translate(IParameterTranslatorSet translators, string name, string value)
        {
            object translated = null;
            switch (name)
            {
                case "Unit":
                    translated = translators.Unit.Translate(value);
                    break;
                case "ImRange":
                    translated = translators.SmuMonitorSetup.TranslateImRange(value);
                    break;
                case "VmRange":
                    translated = translators.SmuMonitorSetup.TranslateVmRange(value);
                    break;
            }
            return translated == null ? value : translated.ToString();
        }

        private static string Family(string typeName)
        {
            string[] parts = (typeName ?? "").Split(',')[0].Split('.');
            string ns = parts.Length > 1 ? parts[parts.Length - 2] : "";
            return ns.StartsWith("Ag") ? ns : "";
        }
    }

    public static class TestSetupProvider
    {
        public delegate TestSetup TestSetupConverter(TestSetup setup);

        public static TestSetupConverter Converter { get; private set; }

        public static TestSetupConverter TracerConverter { get; private set; }

        public static void SetTestSetupConverter(TestSetupConverter converter)
        {
            Converter = converter;
        }

        public static void SetTracerTestSetupConverter(TestSetupConverter converter)
        {
            TracerConverter = converter;
        }
    }

    public static class TestSetupPlugin
    {
        public delegate TestSetup TestSetupConverter(TestSetup setup);

        public static TestSetupConverter Converter { get; private set; }

        public static TestSetupConverter TracerConverter { get; private set; }

        public static void SetTestSetupConverter(TestSetupConverter converter)
        {
            Converter = converter;
        }

        public static void SetTracerTestSetupConverter(TestSetupConverter converter)
        {
            TracerConverter = converter;
        }
    }

    public class DataControlPluginProvider : PluginProvider
    {
    }
}

namespace Agilent.B1500.Test.Methods.ServiceInterface
{
    public sealed class TestMethodsServiceInterfacePlaceholder
    {
    }
}
