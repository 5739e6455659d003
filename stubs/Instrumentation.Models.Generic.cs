// Stand-in for the instrument model library's generic resources: qualifiers, descriptors and their sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    // A qualifier fulfils another when it is of the other's kind or of a kind derived from it.
    public class ResourceQualifier
    {
        public bool Fulfills(ResourceQualifier other)
        {
            return other != null && other.GetType().IsInstanceOfType(this);
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }

    public class VoidResourceQualifier : ResourceQualifier
    {
    }

    public class ResourceQualifierSet : ReadOnlyCollection<ResourceQualifier>
    {
        public ResourceQualifierSet(ResourceQualifier[] qualifiers) : base(qualifiers)
        {
        }
    }

    // Equal by value: the same name and the same kind of qualifier.
    public class ResourceDescriptor
    {
        public ResourceDescriptor(ResourceQualifier qualifier, string name)
        {
            Qualifier = qualifier;
            Name = name;
        }

        public ResourceQualifier Qualifier { get; private set; }
        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var d = obj as ResourceDescriptor;
            return d != null && d.Name == Name && Equals(d.Qualifier, Qualifier);
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        // Splits "SMU<number>[:<kind>]"; the kind comes back upper case, "" when absent.
        protected static int ParseSmuName(string name, out string kind)
        {
            int number;
            string[] parts = (name ?? "").Trim().ToUpperInvariant().Split(':');
            if (parts.Length > 2 || !parts[0].StartsWith("SMU") || !int.TryParse(parts[0].Substring(3), out number) || number < 1)
                throw new ArgumentException("Not an SMU name: " + name);
            kind = parts.Length == 2 ? parts[1] : "";
            return number;
        }
    }

    public class ResourceDescriptorSet : Collection<ResourceDescriptor>
    {
        public ResourceDescriptorSet()
        {
        }

        public ResourceDescriptorSet(IList<ResourceDescriptor> list) : base(list)
        {
        }
    }

    public class ResourceLabelTable : Dictionary<ResourceDescriptor, string>
    {
    }
}
