/*
 * Groups four plugin providers, each wrapped in a PluginSocketProvider and given the keyword
 * prefix "Miscellaneous", and answers lookups over them by component or by keyword.
 */
using System;

using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Scripting.Program.ServiceInterface;

namespace Agilent.B1500.Test.Bench {

public class MiscellaneousPluginProviderGroup : AutoMarshalByRefObject, IDefaultProgramComponentProviderGroup {

  const string keywordPrefix = "Miscellaneous";

  string name;
  PluginSocketProvider[] providers;

  public MiscellaneousPluginProviderGroup(string name) {
    Throw.ForNull(name);
    this.name = name;
    providers = new PluginSocketProvider[]{
      new PluginSocketProvider(new GpibInterface.GpibInterfacePluginProvider()),
      new PluginSocketProvider(new DialogboxInterface.MessageboxInterfacePluginProvider()),
      new PluginSocketProvider(new CommandInterface.CommandInterfacePluginProvider()),
      new PluginSocketProvider(new Methods.DataControlPluginProvider())
    };
    for (int i = 0; i < providers.Length; ++i) {
      providers[i].KeywordPrefix = keywordPrefix;
    }
  }

  string IProgramComponentProviderGroup.Name {
    get { return name; }
  }

  bool IProgramComponentProviderGroup.HasProgramComponentProvider(IProgramComponent component) {
    // Linear scan that returns true as soon as any provider claims the component.
    for (int i = 0; i < providers.Length; ++i) {
      if (providers[i].IsProgramComponentProvider(component)) { return true; }
    }
    return false;
  }

  bool IProgramComponentProviderGroup.HasProgramComponentProvider(string providerKeyword) {
    return GetProgramComponentProvider(providerKeyword) != null;
  }

  IProgramComponentProvider IProgramComponentProviderGroup.GetProgramComponentProvider(string providerKeyword) {
    return GetProgramComponentProvider(providerKeyword);
  }

  /// <summary>
  /// Builds a fresh array on each call, so callers can overwrite entries without touching the
  /// group's own providers.
  /// </summary>
  IProgramComponentProvider[] IDefaultProgramComponentProviderGroup.GetProviderList() {
    var list = new IProgramComponentProvider[providers.Length];
    providers.CopyTo(list, 0);
    return list;
  }

  /// <summary>
  /// Exact keyword match, first match wins; returns null when none matches, which the keyword
  /// HasProgramComponentProvider turns into false.
  /// </summary>
  IProgramComponentProvider GetProgramComponentProvider(string providerKeyword) {
    for (int i = 0; i < providers.Length; ++i) {
      if (providers[i].Keyword == providerKeyword) { return providers[i]; }
    }
    return null;
  }

}

}
