// Stand-in for the host program's script program library: program sequences, plug-in providers and their keywords.
using System.Collections.Generic;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Scripting.Program.ServiceInterface;

namespace Agilent.B1500.Scripting.Program
{
    public enum PluginSetType
    {
        DefaultProgramComponentProvider
    }

    public class ProgramComponentProviderSet
    {
        public ProgramComponentProviderSet(string category, string keywordPrefix, PluginSetType type)
        {
            Category = category;
            KeywordPrefix = keywordPrefix;
            Type = type;
        }

        public string Category { get; private set; }

        public string KeywordPrefix { get; private set; }

        public PluginSetType Type { get; private set; }
    }

    public class ProgramComponentProviderSetCollection : List<ProgramComponentProviderSet>
    {
    }

    public class ProgramComponentProviderGroupSet : List<IProgramComponentProviderGroup>
    {
    }

    public class ProgramSequence
    {
        public ProgramSequence()
        {
            ProgramComponentProviderSets = new ProgramComponentProviderSetCollection();
            ProgramComponentProviderGroupSet = new ProgramComponentProviderGroupSet();
            Calls = new List<string>();
        }

        // The keywords of the program components the procedure calls, e.g. "Application Test:Name".
        public List<string> Calls { get; private set; }

        public ProgramComponentProviderSetCollection ProgramComponentProviderSets { get; private set; }

        public ProgramComponentProviderGroupSet ProgramComponentProviderGroupSet { get; private set; }

        public ProgramComponentProviderSet BuiltinProgramComponentProviderSet { get; private set; }

        public void SetupBuiltinProgramComponentProviderSet(ProgramComponentProviderSet set)
        {
            BuiltinProgramComponentProviderSet = set;
        }

        // An imported procedure calling a component no provider group knows cannot be loaded.
        internal void ResolveCalls()
        {
            foreach (string keyword in Calls)
            {
                if (!ProgramComponentProviderGroupSet.Exists(g => g.HasProgramComponentProvider(keyword)))
                {
                    int index = keyword.IndexOf(ProgramComponentProvider.Separator);
                    throw new UnknownProgramComponentImportedException(index < 0 ? "" : keyword.Substring(0, index), keyword);
                }
            }
        }
    }

    public class PluginProvider : AutoMarshalByRefObject
    {
        public virtual string Keyword
        {
            get
            {
                string name = GetType().Name;
                return name.EndsWith("PluginProvider") ? name.Substring(0, name.Length - "PluginProvider".Length) : name;
            }
        }
    }

    public static class ProgramComponentProvider
    {
        public const string Separator = ":";

        public static string ComposeKeyword(string prefix, string body)
        {
            return string.IsNullOrEmpty(prefix) ? body : prefix + Separator + body;
        }

        public static string GetKeywordBody(string keyword)
        {
            int index = keyword.IndexOf(Separator);
            return index < 0 ? keyword : keyword.Substring(index + Separator.Length);
        }
    }

    public class PluginSocketProvider : AutoMarshalByRefObject, IProgramComponentProvider
    {
        public PluginSocketProvider(PluginProvider provider)
        {
            Provider = provider;
        }

        public PluginProvider Provider { get; private set; }

        public string KeywordPrefix { get; set; }

        public string Keyword
        {
            get { return ProgramComponentProvider.ComposeKeyword(KeywordPrefix, Provider.Keyword); }
        }

        public bool IsProgramComponentProvider(IProgramComponent component)
        {
            return component != null && component.ProviderKeyword == Keyword;
        }
    }
}

namespace Agilent.B1500.Scripting.Program.ServiceInterface
{
    public interface IProgramComponent
    {
        string ProviderKeyword { get; }
    }

    public interface IProgramComponentProvider
    {
        string Keyword { get; }
    }

    public interface IProgramComponentProviderGroup
    {
        string Name { get; }
        bool HasProgramComponentProvider(IProgramComponent component);
        bool HasProgramComponentProvider(string providerKeyword);
        IProgramComponentProvider GetProgramComponentProvider(string providerKeyword);
    }

    public interface IDefaultProgramComponentProviderGroup : IProgramComponentProviderGroup
    {
        IProgramComponentProvider[] GetProviderList();
    }

    public class ProgramAbendException : ScriptingException
    {
        public ProgramAbendException(NlsException cause) : base(cause.Message, cause)
        {
        }
    }

    public class UnknownProgramComponentImportedException : ScriptingException
    {
        public UnknownProgramComponentImportedException(string keywordPrefix, string keyword)
            : base("Unknown program component: " + keyword)
        {
            KeywordPrefix = keywordPrefix;
            Keyword = keyword;
        }

        public string KeywordPrefix { get; private set; }

        public string Keyword { get; private set; }
    }
}
