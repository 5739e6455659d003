/*
 * Runs favorite test setups from OnhandSetupManager: either one setup chosen by key through
 * SetUp(string) or, when none is chosen, every subjected item of the effective sequence, each
 * repeated TestRepeatCount times. setupMutex keeps key selection and runs apart; SetUp gives up at
 * once if a run holds it, while RunSetup waits for it. Each test run wires the data events,
 * increments subjected and goes through the base class RunSetup, and one RunSetup call advances
 * the test info count once when at least one test ran. During a sequence run, the export handshake
 * pauses each later test until ExportFileExecuted reports the previous files written.
 */
using System.Threading;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Products;
using Agilent.B1500.Test.Products.Transformation;
using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using System;
using Agilent.B1500.Library;

namespace Agilent.B1500.Test.Bench {

public class PresetTestSetupFixture : TestSetupFixture, IPresetTestSetupFixture {
  
  #region フィールド
  //ISetupContext型
  ISetupContext context;
  Mutex setupMutex;
  TestSetup setup;
  AnalysisSuiteSelector analysisSelector;
  /// <summary>
  /// Number of tests started in the current RunSetup; RunSetup resets it to 0.
  /// </summary>
  int subjected;
  bool aborting;
  bool disposed;
  ManualResetEvent exportFileReady;
  #endregion
  
  #region コンストラクター
  /// <summary>
  /// The default wiring uses a NullTestInfo, so CountUp has no lasting effect.
  /// </summary>
  public PresetTestSetupFixture() :
    this(new NullTestInfo(), new AnalysisSuiteControl(), new NullThermometer(), new
        Options()) {}

  public PresetTestSetupFixture(ITestInfo info, AnalysisSuiteControl analysisControl,
                                IThermometer thermoemter, ServiceInterface.IOptions options) :
    // グローバルコンテキストを使用
    this(info, GlobalContext.Context, analysisControl, thermoemter, options) {}
  #endregion //コンストラクター

  #region プロパティ
  /// <summary>
  /// Write-only. It is read before each test in the sequence, so it stops the next test, not the
  /// current one, and RunSetup clears it on entry, so it must be set while a run is in progress.
  /// </summary>
  public bool Aborting {
    set { aborting = value; }
  }
  #endregion

  /// <summary>
  /// True only while the subjected sequence runs; ExportFileExecuted signals only while it is true.
  /// </summary>
  bool quicktestrun = false;

  #region インスタンス構築
  /// <summary>
  /// Each construction resets and resyncs the shared favorite-setup manager before any field is
  /// set.
  /// </summary>
  public PresetTestSetupFixture(ITestInfo info, ISetupContext context , AnalysisSuiteControl analysisControl,
      IThermometer thermometer, ServiceInterface.IOptions options) :
    base(info, analysisControl, thermometer, options) {
    Throw.ForNull(context);
    // お気に入りセットアップ管理のリセット
    OnhandSetupManager.Reset();
    // お気に入りセットアップ管理の同期
    OnhandSetupManager.Sync();
    this.context = context;
    setupMutex = new Mutex();
    setup =  null;
    analysisSelector = null;
    subjected = 0;
    aborting = false;
    exportFileReady = new ManualResetEvent(false);
  }
  #endregion

  #region インスタント破棄
  public void Dispose() {
    // Calls after the first do nothing.
    if (!disposed) {
      setupMutex.Close();
      exportFileReady.Close();
      context = null;
      setupMutex = null;
      setup =  null;
      analysisSelector = null;
      disposed = true;
    }
  }
  #endregion

  // セットアップの直接指定は受け付けない
  public override bool SetUp(TestSetup setup) {
    // 12/5 上位クラスのオーバーライドメソッド
    return false;
  }

  // セットアップとアナリシスの直接指定は受け付けない
  public override bool SetUp(TestSetup setup, AnalysisSuite analysis) {
    // 12/5　上位クラスのオーバーライドメソッド
    return false;
  }

  // パッケージからのセットアップ読み込みは受け付けない
  public override bool ImportSetup(PackageTransporter transporter) {
    // 12/5 上位クラスのオーバーライドメソッド
    return false;
  }

  // 12/06 Key　検索でセットアップ情報を取得
  public bool SetUp(string key) {
    // Zero timeout: returns false at once while RunSetup holds the mutex. Otherwise the result is
    // true only when a setup is stored for the next RunSetup.
    if (setupMutex.WaitOne(TimeSpan.Zero, false)) {
      try {
        return (setup = AdaptForExecution(FindByKey(key), options)) != null;
      } finally {
        setupMutex.ReleaseMutex();
      }
    }
    return false;
  }

  // 12/06 シーケンスを呼び出し，セットアップからのテストを実行
  public override bool RunSetup() {
    // Blocks until any SetUp(key) in progress releases the mutex.
    setupMutex.WaitOne();
    try {
      subjected = 0;
      aborting = false;
      try {
        // 12/6 セットアップファイルの設定と実行．
        return SetUpAndRun();
      } finally {
        // テストを1件以上実行した場合は走査回数をカウントアップ
        if(subjected > 0) {
          // Runs even when the run fails or throws, and once per RunSetup: three subjected items
          // repeated twice each give subjected 6 but a single CountUp.
          info.CountUp();
        }
      }
    } finally {
      setupMutex.ReleaseMutex();
    }
  }

  // テストセットアップの取得
  protected override TestSetup GetSetup() {
    return setup;
  }

  // 12/06 アナリシスセットアップの取得
  protected override AnalysisSuite GetAnalysis() {
    // Null until BindOutput has stored a selector.
    return analysisSelector == null ? null : analysisSelector.Selected;
  }

  // アナリシスセレクタを保持し，セットアップの出力をバインド
  protected override void BindOutput(AnalysisSuiteSelector analysisSelector) {
    // With no stored setup, the selector is neither kept nor bound.
    if (setup != null) {
      this.analysisSelector = analysisSelector;
      this.analysisSelector.NameSpace = setup.Profile.Name;
      setup.BindOutput(this.analysisSelector);
    }
  }

  // テストレコードごとのテスト情報の更新は行わない
  protected override void UpdateTestInfoForEachTestRecord() {}

  #region セットアップファイルの実行
  bool SetUpAndRun() {
    // 指定されたセットアップ，または対象のセットアップすべてを実行
    try {
      return setup != null ? SetUpAndRunSetup() : SetUpAndRunEachSubjected();
    } finally {
      // Clearing the setup means a later RunSetup without a new SetUp(key) runs the whole
      // subjected sequence.
      setup = null;
    }
  }
  // 12/06 セットアップからテストの実行
  bool SetUpAndRunSetup() {
    return SetUpAndRunSetup(true);
  }

  bool SetUpAndRunSetup(bool recording) {
    // Handlers are removed before being added, so repeated runs of the same setup don't attach
    // them twice.
    setup.DataReady -= DispatchDataReady;
    setup.DataSealed -= StoreSealedData;
    // 12/5 温度計コントローラー
    setup.SetExternalScriptContextQuery(CreateThermometerScriptContext);
    setup.DataReady += DispatchDataReady;
    // Items not marked for recording still run and dispatch data, but their sealed data is not
    // stored.
    if (recording) {
      setup.DataSealed += StoreSealedData;
    }
    #region テスト数　カウント
    subjected++;
    #endregion
    return base.RunSetup();
  }


  bool SetUpAndRunEachSubjected() {
    // Lets ExportFileExecuted signal the wait below.
    quicktestrun = true;
    exportFileReady.Reset();
    TestSetupSequence sequence = OnhandSetupManager.Onhands.EffectiveList.Sequence;
    for (int i = 0, count = sequence.Count; i < count; ++i) {
      TestSetupSequenceItem item = sequence[i];
      // 実行対象のセットアップであれば
      if (item.Subjected) {
        RenewRunLinkage();
        setup = AdaptForExecution(item.Setup, options);
        // 指定された回数繰り返す
        for (int n = 0; n < item.TestRepeatCount; ++n) {
          // エクスポートが有効な場合は，2回目以降の実行前にファイルエクスポート完了を待つ
          if (ExportExcelEnabled
          || ExportImageEnabled
          || ExportParametersEnabled) {
            // The first test of the run does not wait; each later one does, so one item repeated 3
            // times waits before its second and third runs.
            if (subjected > 0) {
                  exportFileReady.WaitOne();
                  exportFileReady.Reset();
            }
          }
          // 中止要求の確認
          if (aborting
          // セットアップの実行
          || !SetUpAndRunSetup(item.Recording)) {
            // Stops the whole sequence on an abort or on the first failing test.
            return false;
          }

        }
      }
    }
    quicktestrun = false;
    return true;
  }

  // 12/5 テストセットアップのキーをファイルローダーから検索し，戻り値で返す
  static TestSetup FindByKey(string value) {
    TestSetupSequenceItem item = OnhandSetupManager.Onhands.EffectiveList.Sequence.FindByKey(value);
    return item == null ? null : item.Setup;
  }

  // 12/5 テストセットアップを機器情報を更新したセットアップで上書き
  static TestSetup AdaptForExecution(TestSetup setup, ServiceInterface.IOptions options) {
    // 12/5 TracerTestインスタンスを作成し，適切な値をセット
    PrimitiveTestSetup temp = new TracerTestSetupTransformer(options.TracerTestOptions).Transform(setup as TracerTestSetup);
    // When the transformer returns null, the setup passes through unchanged.
    return temp != null ? temp : setup;
  }
  #endregion

  public override bool ExportFileExecuted() {
    // Outside a sequence run, nothing is signaled and false is returned.
    if (quicktestrun) {
      exportFileReady.Set();
      return true;
    }
    return false;
  }
}

}
