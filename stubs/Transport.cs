// Stand-in for the host program's transport library: plain transportable setups and definitions, written with XmlSerializer.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Transport
{
    public class TestParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class TestSetup
    {
        public TestSetup()
        {
            Parameters = new List<TestParameter>();
        }

        public string SetupType { get; set; }

        public string Title { get; set; }

        public List<TestParameter> Parameters { get; set; }
    }

    public class TestDefinition
    {
        public TestDefinition()
        {
            TargetModels = new List<string>();
            Categories = new List<TestParameter>();
            Calls = new List<string>();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public List<string> TargetModels { get; set; }

        public List<TestParameter> Categories { get; set; }

        public List<string> Calls { get; set; }
    }

    public class TestDefinitionReadOnlyCollection : ReadOnlyCollection<TestDefinition>
    {
        public TestDefinitionReadOnlyCollection(IList<TestDefinition> list) : base(list)
        {
        }
    }

    public class TestSetupPackage
    {
        public TestSetupPackage(TestSetup setup)
        {
            TestSetup = setup;
        }

        public TestSetupPackage(PackageTransporter transporter)
        {
            TestSetup = transporter.Read<TestSetup>();
        }

        public TestSetup TestSetup { get; private set; }

        public PackageTransporter CreateTransporter()
        {
            return PackageTransporter.Write(TestSetup);
        }
    }

    public class TestDefinitionSetPackage
    {
        private readonly List<TestDefinition> definitions;

        public TestDefinitionSetPackage()
        {
            definitions = new List<TestDefinition>();
        }

        public TestDefinitionSetPackage(PackageTransporter transporter)
        {
            definitions = transporter.Read<List<TestDefinition>>();
        }

        public TestDefinitionReadOnlyCollection TestDefinitions
        {
            get { return new TestDefinitionReadOnlyCollection(definitions); }
        }

        public void AddDefinition(TestDefinition definition)
        {
            definitions.Add(definition);
        }

        public PackageTransporter CreateTransporter()
        {
            return PackageTransporter.Write(definitions);
        }
    }
}

namespace Agilent.B1500.Transport.ServiceInterface
{
    public class PackageTransporter
    {
        public PackageTransporter(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }

        internal static PackageTransporter Write<T>(T content)
        {
            var stream = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(stream, content);
            stream.Position = 0;
            return new PackageTransporter(stream);
        }

        internal T Read<T>()
        {
            if (Stream.CanSeek)
            {
                Stream.Position = 0;
            }
            return (T)new XmlSerializer(typeof(T)).Deserialize(Stream);
        }
    }
}
