// Stand-in for the host program's application test library: definitions kept as files in the library folder, their catalog and setups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Scripting;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.ApplicationTest
{
    public interface IPluginController
    {
        ProgramSequence PresetPlugins(ProgramSequence procedure);
    }

    public static class ExternalContext
    {
        public delegate ResourceQualifierSet ResourceQualifiersQuery();

        public delegate ResourceDescriptor ResourceAllocationQuery(ResourceQualifier qualifier, ResourceDescriptor resource);

        public static ResourceQualifiersQuery FullQualifiersQuery { get; private set; }

        public static ResourceQualifiersQuery NativeQualifiersQuery { get; private set; }

        public static ResourceAllocationQuery EquivalentResourceQuery { get; private set; }

        public static Func<ResourceDescriptorSet> ResourceQuery { get; private set; }

        public static Func<IdentifiableScriptObjectPool> ScriptAddonQuery { get; private set; }

        public static IPluginController PluginImportController { get; private set; }

        public static void SetFullQualifiersQuery(ResourceQualifiersQuery query)
        {
            FullQualifiersQuery = query;
        }

        public static void SetNativeQualifiersQuery(ResourceQualifiersQuery query)
        {
            NativeQualifiersQuery = query;
        }

        public static void SetEquivalentResourceQuery(ResourceAllocationQuery query)
        {
            EquivalentResourceQuery = query;
        }

        public static void SetResourceQuery(Func<ResourceDescriptorSet> query)
        {
            ResourceQuery = query;
        }

        public static void SetScriptAddonQuery(Func<IdentifiableScriptObjectPool> query)
        {
            ScriptAddonQuery = query;
        }

        public static void SetPluginImportController(IPluginController controller)
        {
            PluginImportController = controller;
        }
    }

    public class ApplicationTestCategory
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }
    }

    public class ApplicationTestCategorySet : List<ApplicationTestCategory>
    {
    }

    public class ApplicationTestProfile
    {
        public ApplicationTestProfile(string name, string description)
        {
            Name = name;
            Description = description;
            TargetModels = new List<string>();
            Categories = new ApplicationTestCategorySet();
        }

        public string Name { get; internal set; }

        public string Description { get; set; }

        public List<string> TargetModels { get; private set; }

        public ApplicationTestCategorySet Categories { get; private set; }

        public void AddTargetModels(string[] models)
        {
            TargetModels.AddRange(models.Except(TargetModels));
        }
    }

    public class ApplicationTestDefinition : IApplicationTestDefinition
    {
        public ApplicationTestDefinition() : this(new ApplicationTestProfile("Untitled", ""))
        {
        }

        public ApplicationTestDefinition(ApplicationTestProfile profile)
        {
            Profile = profile;
            Procedure = new ProgramSequence();
        }

        public ApplicationTestProfile Profile { get; private set; }

        public ProgramSequence Procedure { get; private set; }

        public List<long> GetFileSize()
        {
            Transport.TestDefinition t;
            Export(out t);
            var stream = new MemoryStream();
            new XmlSerializer(typeof(Transport.TestDefinition)).Serialize(stream, t);
            return new List<long> { stream.Length };
        }

        public List<long> GetChildrenFileSize()
        {
            return new List<long>();
        }

        public void Import(Transport.TestDefinition definition)
        {
            Read(definition);
            if (ExternalContext.PluginImportController != null)
            {
                ExternalContext.PluginImportController.PresetPlugins(Procedure);
                Procedure.ResolveCalls();
            }
        }

        public void Export(out Transport.TestDefinition definition)
        {
            definition = new Transport.TestDefinition { Name = Profile.Name, Description = Profile.Description };
            definition.TargetModels.AddRange(Profile.TargetModels);
            definition.Categories.AddRange(Profile.Categories.Select(c => new Transport.TestParameter { Name = c.Name, Value = c.Enabled.ToString() }));
            definition.Calls.AddRange(Procedure.Calls);
        }

        internal void Read(Transport.TestDefinition definition)
        {
            Profile = new ApplicationTestProfile(definition.Name, definition.Description);
            Profile.AddTargetModels(definition.TargetModels.ToArray());
            Profile.Categories.AddRange(definition.Categories.Select(c => new ApplicationTestCategory { Name = c.Name, Enabled = bool.Parse(c.Value) }));
            Procedure.Calls.Clear();
            Procedure.Calls.AddRange(definition.Calls);
        }
    }

    public class ApplicationTestSetupProfile : TestSetupProfile
    {
        public ApplicationTestSetupProfile(ApplicationTestProfile profile)
        {
            TestProfile = profile;
        }

        public ApplicationTestProfile TestProfile { get; private set; }

        public override string Name
        {
            get { return TestProfile.Name; }
            set { TestProfile.Name = value; }
        }
    }

    public class ApplicationTestSetup : TestSetup, IApplicationTestSetup
    {
        private readonly ApplicationTestDefinition definition;

        public ApplicationTestSetup() : this(new ApplicationTestDefinition())
        {
        }

        public ApplicationTestSetup(ApplicationTestDefinition definition) : base(new ApplicationTestSetupProfile(definition.Profile))
        {
            this.definition = definition;
        }

        public new ApplicationTestSetupProfile Profile
        {
            get { return (ApplicationTestSetupProfile)base.Profile; }
        }

        public Dictionary<string, string> TestParameters
        {
            get { return Parameters; }
        }

        public IApplicationTestDescriptor Definition
        {
            get { return new ApplicationTestProvider(definition); }
        }

        public bool Debugging { get; private set; }

        public static ApplicationTestSetup CreateForDebugging(ApplicationTestDefinition definition)
        {
            return new ApplicationTestSetup(definition) { Debugging = true };
        }

        public void EndDebugging()
        {
            Debugging = false;
        }

        public ApplicationTestDefinition GetDefinition()
        {
            return definition;
        }

        public ResourceLabelTable CreateResourceLabels()
        {
            return new ResourceLabelTable();
        }

        public void PrefetchProcedure()
        {
        }
    }

    public class ApplicationTestProvider : IApplicationTestDescriptor
    {
        private readonly Transport.TestDefinition stored;

        public ApplicationTestProvider(ApplicationTestDefinition definition)
        {
            definition.Export(out stored);
            LastWriteTime = DateTime.Now;
        }

        internal ApplicationTestProvider(Transport.TestDefinition stored, DateTime time)
        {
            this.stored = stored;
            LastWriteTime = time;
        }

        public string Name
        {
            get { return stored.Name; }
        }

        internal DateTime LastWriteTime { get; set; }

        internal Transport.TestDefinition Stored
        {
            get { return stored; }
        }

        public ApplicationTestSetup CreateSetup()
        {
            return new ApplicationTestSetup(RecallDefinition());
        }

        public ApplicationTestDefinition RecallDefinition()
        {
            var definition = new ApplicationTestDefinition();
            definition.Read(stored);
            return definition;
        }

        public DateTime GetLastWriteTime()
        {
            return LastWriteTime;
        }
    }

    public class ApplicationTestCatalog : IApplicationTestCatalog
    {
        private readonly List<ApplicationTestProvider> providers = new List<ApplicationTestProvider>();
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Transport.TestDefinition));

        public int Count
        {
            get { return providers.Count; }
        }

        public ApplicationTestProvider this[int index]
        {
            get { return providers[index]; }
        }

        public string PrimaryTargetModel { get; private set; }

        public int IndexOf(IApplicationTestDescriptor descriptor)
        {
            var provider = descriptor as ApplicationTestProvider;
            return provider == null ? -1 : IndexOf(provider.Name);
        }

        public int IndexOf(string programName)
        {
            return providers.FindIndex(p => p.Name == programName);
        }

        public void Add(ApplicationTestProvider provider)
        {
            providers.Add(Write(provider));
        }

        public void SwapAt(int index, ApplicationTestProvider provider)
        {
            Delete(providers[index]);
            providers[index] = Write(provider);
        }

        public void Remove(IApplicationTestDescriptor descriptor)
        {
            int index = IndexOf(descriptor);
            if (index >= 0)
            {
                Delete(providers[index]);
                providers.RemoveAt(index);
            }
        }

        public void AssertUniqueness(IApplicationTestDefinition definition)
        {
            var d = definition as ApplicationTestDefinition;
            if (d != null && IndexOf(d.Profile.Name) >= 0)
            {
                throw new ArgumentException("An application test of this name exists: " + d.Profile.Name);
            }
        }

        public void SetPrimaryTargetModel(string model)
        {
            PrimaryTargetModel = model;
        }

        public ApplicationTestSetup ImportSetup(Transport.TestSetup setup)
        {
            if (SetupKind.Of(setup.SetupType ?? "") != typeof(ApplicationTestSetup).Name)
            {
                return null;
            }
            int index = IndexOf(setup.Title);
            ApplicationTestSetup imported = index < 0 ? new ApplicationTestSetup() : providers[index].CreateSetup();
            imported.Import(setup);
            return imported;
        }

        internal void Clear()
        {
            providers.Clear();
        }

        internal void Load()
        {
            if (!Directory.Exists(Folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(Folder, "*.xml"))
            {
                Transport.TestDefinition stored;
                using (var stream = File.OpenRead(file))
                {
                    stored = (Transport.TestDefinition)serializer.Deserialize(stream);
                }
                if (IndexOf(stored.Name) < 0)
                {
                    providers.Add(new ApplicationTestProvider(stored, File.GetLastWriteTime(file)));
                }
            }
        }

        private static string Folder
        {
            get { return Path.Combine(LibraryManager.StoreDirectory, "ApplicationTests"); }
        }

        private static string PathOf(ApplicationTestProvider provider)
        {
            string name = string.Concat(provider.Name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(Folder, name + ".xml");
        }

        private static ApplicationTestProvider Write(ApplicationTestProvider provider)
        {
            Directory.CreateDirectory(Folder);
            using (var stream = File.Create(PathOf(provider)))
            {
                serializer.Serialize(stream, provider.Stored);
            }
            provider.LastWriteTime = File.GetLastWriteTime(PathOf(provider));
            return provider;
        }

        private static void Delete(ApplicationTestProvider provider)
        {
            File.Delete(PathOf(provider));
        }
    }

    public class ApplicationTestPortMap
    {
        private readonly Dictionary<string, string> ports = new Dictionary<string, string>();

        public void Learn(Dictionary<string, string> parameters)
        {
            foreach (var p in parameters)
            {
                ports[p.Key] = p.Value;
            }
        }

        public void FixUp(Dictionary<string, string> parameters, ResourceDescriptorSet resources)
        {
            for (int i = 0; i < resources.Count; i++)
            {
                foreach (var p in ports.Where(p => parameters.ContainsKey(p.Key) && p.Value == resources[i].ToString()))
                {
                    parameters[p.Key] = p.Value;
                }
            }
        }
    }

    public static class ApplicationTestManager
    {
        private static readonly ApplicationTestCatalog catalog = new ApplicationTestCatalog();
        private static readonly ApplicationTestPortMap portMap = new ApplicationTestPortMap();

        public static ApplicationTestCatalog Catalog
        {
            get { return catalog; }
        }

        public static ApplicationTestPortMap PortMap
        {
            get { return portMap; }
        }

        public static void Terminate()
        {
            catalog.Clear();
        }

        public static void Reset()
        {
            catalog.Clear();
        }

        public static void Sync()
        {
            catalog.Load();
        }
    }

    public class ApplicationTestPluginProviderGroup : IProgramComponentProviderGroup
    {
        private const string KeywordPrefix = "Application Test";
        private readonly ApplicationTestCatalog catalog;

        public ApplicationTestPluginProviderGroup(string name, ApplicationTestCatalog catalog)
        {
            Name = name;
            this.catalog = catalog;
        }

        public string Name { get; private set; }

        public bool HasProgramComponentProvider(IProgramComponent component)
        {
            return Sockets().Any(s => s.IsProgramComponentProvider(component));
        }

        public bool HasProgramComponentProvider(string providerKeyword)
        {
            return GetProgramComponentProvider(providerKeyword) != null;
        }

        public IProgramComponentProvider GetProgramComponentProvider(string providerKeyword)
        {
            return Sockets().FirstOrDefault(s => s.Keyword == providerKeyword);
        }

        private IEnumerable<PluginSocketProvider> Sockets()
        {
            for (int i = 0; i < catalog.Count; i++)
            {
                yield return new PluginSocketProvider(new ApplicationTestPluginProvider(catalog[i].Name)) { KeywordPrefix = KeywordPrefix };
            }
        }

        private class ApplicationTestPluginProvider : PluginProvider
        {
            private readonly string name;

            public ApplicationTestPluginProvider(string name)
            {
                this.name = name;
            }

            public override string Keyword
            {
                get { return name; }
            }
        }
    }
}

namespace Agilent.B1500.Test.Methods.ApplicationTest.ServiceInterface
{
    public interface IApplicationTestCatalog
    {
    }

    public interface IApplicationTestSetup
    {
    }

    public interface IApplicationTestDefinition
    {
    }

    public interface IApplicationTestDescriptor
    {
    }
}
