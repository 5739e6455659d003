/*
 * Builds the plugin provider set and groups once per controller and installs them into program
 * sequences. The constructor creates one built-in provider set and five provider groups, each
 * named by a Category constant. PresetPlugins then replaces the sequence's provider sets with the
 * built-in set and adds the five groups to its group set. Every sequence preset by one controller
 * therefore shares the same provider instances.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Scripting.Program;
using Agilent.B1500.Test.Methods.ApplicationTest;
using Agilent.B1500.Test.Methods.PrimitiveTest;

namespace Agilent.B1500.Test.Bench {
public class PluginController : IPluginController {
// Program Componentsの分類

  #region プロバイダー種別
  public class Category {
    /// <summary>
    /// These strings become the names given to the provider set and groups built in the
    /// constructor.
    /// </summary>
    public const string BuiltinComponent = "Program Component";
    public const string ApplicationTest = "Application Test";
    public const string Analysis = "Analysis";
    public const string PrimitiveTest = "Classic Test";
    public const string Miscellaneous = "Miscellaneous";
    public const string OnhandSetup = "My Favorite Setup";
  }
  public class KeywordPrefix {
    public const string BuiltinComponent = "Program Component";
    public const string ApplicationTest = "Application Test";
  }
  #endregion

  // ビルトインコンポーネント用のプロバイダー
  readonly ProgramComponentProviderSet builtin;
  // 12/5 ApplicationTest用のローダー
  readonly ApplicationTestPluginProviderGroup apps;
  readonly AnalysisPluginProviderGroup analysis; // 12/5 Analysis用のローダー
  readonly PrimitiveTestPluginProviderGroup prims; //12/5 PrimitiveTestのローダー
  readonly MiscellaneousPluginProviderGroup miscs;
  readonly Products.OnhandSetupPluginProviderGroup onhands; // 12/5 Testsetupのローダー

  #region コンストラクター
  /// <summary>
  /// プラグイン制御クラスを生成します。<br/>
  /// </summary>
  /// <param name="catalog">アプリケーションテストのカタログ</param>
  public PluginController(ApplicationTestCatalog catalog) :
    this(catalog, new Products.OnhandSetupListSet(), new Options()) {}

  /// <summary>
  /// プラグイン制御クラスを生成します。<br/>
  /// </summary>
  /// <param name="catalog">アプリケーションテストのカタログ</param>
  /// <param name="onhands">お気に入りセットアップのリスト</param>
  /// <param name="options">オプション</param>
  public PluginController(ApplicationTestCatalog catalog, Products.OnhandSetupListSet onhands, ServiceInterface.IOptions options) {
    #region 事前条件確認
    // Only catalog and onhands are checked; options is passed on to the favorite-setup group
    // unchecked.
    Throw.ForNull(catalog);
    Throw.ForNull(onhands);
    #endregion
    builtin = new ProgramComponentProviderSet(Category.BuiltinComponent, Category.BuiltinComponent, PluginSetType.DefaultProgramComponentProvider);
    apps = new ApplicationTestPluginProviderGroup(Category.ApplicationTest, catalog);
    analysis = new AnalysisPluginProviderGroup(Category.Analysis);
    // The classic-test group comes from a TestSetupContext factory rather than a constructor.
    prims = TestSetupContext.CreatePluginProviderGroup(Category.PrimitiveTest);
    miscs = new MiscellaneousPluginProviderGroup(Category.Miscellaneous);
    this.onhands = new Products.OnhandSetupPluginProviderGroup(Category.OnhandSetup, onhands, options);
  }
  #endregion

  public ProgramSequence PresetPlugins(ProgramSequence procedure) {
    #region 事前条件確認
    Throw.ForNull(procedure);
    #endregion
    ProgramComponentProviderSetCollection plugins = procedure.ProgramComponentProviderSets;
    // Only ProgramComponentProviderSets is cleared; the group set receives the five groups through
    // Add and is not cleared here.
    plugins.Clear();
    plugins.Add(builtin);
    procedure.SetupBuiltinProgramComponentProviderSet(builtin);
    procedure.ProgramComponentProviderGroupSet.Add(apps);
    procedure.ProgramComponentProviderGroupSet.Add(analysis);
    procedure.ProgramComponentProviderGroupSet.Add(prims);
    procedure.ProgramComponentProviderGroupSet.Add(miscs);
    procedure.ProgramComponentProviderGroupSet.Add(onhands);
    // Returns the same sequence it was given, after changing it.
    return procedure;
  }
}

}
