// Stand-in for the host program's function library: modules persisted with XmlSerializer into one folder.
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Library
{
    public interface ITransaction
    {
        void Rollback();
        void Commit();
    }

    public static class LibraryManager
    {
        static LibraryManager()
        {
            StoreDirectory = Path.Combine(Path.GetTempPath(), "Agilent.B1500.Library");
        }

        public static string StoreDirectory { get; set; }

        public static ITransaction BeginTransaction()
        {
            return new Transaction();
        }

        private class Transaction : ITransaction
        {
            public void Rollback()
            {
            }

            public void Commit()
            {
            }
        }
    }

    public class FunctionModule
    {
        public void Save()
        {
            Directory.CreateDirectory(LibraryManager.StoreDirectory);
            using (var stream = File.Create(GetStorePath(GetType())))
            {
                new XmlSerializer(GetType()).Serialize(stream, this);
            }
        }

        public static object CreateDefaultModuleInstance(Type t)
        {
            string path = GetStorePath(t);
            if (!File.Exists(path))
            {
                throw new ModuleNotFoundException(t.FullName);
            }
            using (var stream = File.OpenRead(path))
            {
                return new XmlSerializer(t).Deserialize(stream);
            }
        }

        private static string GetStorePath(Type t)
        {
            return Path.Combine(LibraryManager.StoreDirectory, t.FullName + ".xml");
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FunctionModuleAttribute : Attribute
    {
        public FunctionModuleAttribute(Type code, Type data, Type profile)
        {
            Code = code;
            Data = data;
            Profile = profile;
        }

        public Type Code { get; private set; }

        public Type Data { get; private set; }

        public Type Profile { get; private set; }

        public bool ModificationControl { get; set; }
    }

    public class PrivateProfile
    {
    }

    public class ModuleNotFoundException : ServiceInterface.FunctionLibraryException
    {
        public ModuleNotFoundException(string module) : base("Module not found: " + module)
        {
        }
    }
}

namespace Agilent.B1500.Library.ServiceInterface
{
    public class CodeModule
    {
    }

    public class DataModule
    {
    }

    public class FunctionLibraryException : NlsException
    {
        public FunctionLibraryException()
        {
        }

        public FunctionLibraryException(string message) : base(message)
        {
        }
    }
}
