/*
 * Groups three analysis plugin providers under a caller-supplied name, each wrapped in a
 * PluginSocketProvider whose KeywordPrefix is set to the constant prefix. All group members are
 * explicit interface implementations, so callers reach them only through
 * IProgramComponentProviderGroup or IDefaultProgramComponentProviderGroup. Lookups by component or
 * by keyword scan the fixed array from the start and stop at the first match. The array is built
 * once in the constructor and never resized or replaced afterwards.
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;
using Agilent.B1500.Test.Methods;

namespace Agilent.B1500.Test.Bench
{
    public class AnalysisPluginProviderGroup : AutoMarshalByRefObject, IDefaultProgramComponentProviderGroup, IProgramComponentProviderGroup
    {
        /// <summary>
        /// Applied to every socket in the constructor, so all three share the same prefix.
        /// </summary>
        private const string keywordPrefix = "Analysis";
        private string name;
        private PluginSocketProvider[] providers;

        public AnalysisPluginProviderGroup( string name )
        {
            Throw.ForNull( name );
            this.name = name;
            providers = new PluginSocketProvider[]
                {
                    new PluginSocketProvider(new AutoAnalysisPluginProvider()),
                    new PluginSocketProvider(new DataSetupPluginProvider()),
                    new PluginSocketProvider(new OperationControlPluginProvider()) 
                };
            // Runs after the array is filled; a provider added to the initializer above picks up
            // the prefix without further changes.
            for ( int i = 0; i < providers.Length; i++ )
                providers[i].KeywordPrefix = keywordPrefix;
        }

        string IProgramComponentProviderGroup.Name
        {
            get { return name; }
        }

        bool IProgramComponentProviderGroup.HasProgramComponentProvider( IProgramComponent component )
        {
            // First socket that claims the component wins; with no match the result is false.
            for ( int i = 0; i < providers.Length; i++ )
            {
                if ( providers[i].IsProgramComponentProvider( component ) )
                    return true;
            }
            return false;
        }

        bool IProgramComponentProviderGroup.HasProgramComponentProvider( string providerKeyword )
        {
            // True exactly when the private lookup finds a socket whose Keyword equals
            // providerKeyword by ordinal, case-sensitive string equality.
            if ( GetProgramComponentProvider( providerKeyword ) == null )
                return false;
            return true;
        }

        IProgramComponentProvider IProgramComponentProviderGroup.GetProgramComponentProvider( string providerKeyword )
        {
            return GetProgramComponentProvider( providerKeyword );
        }

        IProgramComponentProvider[] IDefaultProgramComponentProviderGroup.GetProviderList()
        {
            // A fresh array is returned each call, so a caller that overwrites entries in it
            // leaves the group's own list unchanged.
            IProgramComponentProvider[] list = new IProgramComponentProvider[providers.Length];
            providers.CopyTo( list, 0 );
            return list;
        }

        private IProgramComponentProvider GetProgramComponentProvider( string providerKeyword )
        {
            // Linear scan in array order; for example "X" against three sockets compares up to
            // three keywords and returns null if none match.
            for ( int i = 0; i < providers.Length; i++ )
            {
                if ( providers[i].Keyword == providerKeyword )
                    return providers[i];
            }
            return null;
        }
    }
}
