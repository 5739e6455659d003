/*
 * Runs a caller-supplied method repeatedly between external helper executables. Iterate runs the
 * initializer once, then loops preprocessor, method and postprocessor until a count limit, a
 * breaking response, a waiter break or Break, and ends with the finalizer; IterateForever only
 * repeats the method. Execute starts each helper, polls it and stores its reply in the shared
 * response field, which the loop reads to decide whether to stop and which may replace Target.
 * Break and Abort are called while a loop runs: they set volatile flags, forward to the waiter,
 * and Abort can escalate to killing helpers still running. When any export flag is set, each pass
 * blocks until ExportFileExecuted reports the files written, and every count change is signaled
 * through Counted.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Configuration;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;

using Agilent.B1500.Test.Bench.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Bench {

/// <summary>
/// Serialized under the XmlRoot name; the interface-typed views and the runtime state such as Count
/// are marked XmlIgnore, so only configuration goes to XML.
/// </summary>
[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
[Guid("32097B62-613F-422e-801F-362EA8721565")]
[XmlRoot("IterationFramework", Namespace = "Agilent.B1500.Test.Bench")]
public class IterationFramework : FunctionModule, IIterationFramework, ITestInfo, ICloneable {

  // 走査管理クラス
  // 初期化ファンクション、最終化ファンクション、前処理ファンクション、後処理ファンクション、中断処理ファンクションを管理する

  // ポーリング間隔
  static readonly int pollingSpan = 100;
  // 走査の最小回数
  static readonly int minCount = 0;
  // 初期化ファンクション
  IterationExecutable initializer;
  // 最終化ファンクション
  IterationExecutable finalizer;
  // 前処理ファンクション
  IterationExecutable preprocessor;
  // 後処理ファンクション
  IterationExecutable postprocessor;
  // 中断処理ファンクション
  IterationExecutable abortprocessor;
  // ファンクションの応答
  IterationExecutableResponse response;
  // 走査回数
  int count;
  // 走査回数の上限
  int maxCount;
  // 走査回数による中断の有効／無効
  // （走査回数が上限に達すると中断するか、上限に達しても中断しない）
  bool breakingOnCount;
  // 応答による中断の有効／無効
  bool breakingOnResponse;
  // 応答（代行ターゲットの伝達）の有効／無効
  bool targetingOnResponse;
  // 走査前に走査回数をリセットするかどうか
  bool resetCountOnStart;
  // デバイス種類の補足
  string deviceIDSupplement;
  // 備考
  string remarks;
  // ターゲット
  string target;
  // 波形取得待ちの実行を有効化するかどうか
  bool waiterEnabled;
  // 波形取得待ち
  IIterationWaiter waiter;
  // EXCELファイル出力の有効／無効
  bool exportExcelEnabled;
  // BMPファイル出力の有効／無効
  bool exportImageEnabled;
  // CSVファイル出力の有効／無効
  bool exportParametersEnabled;
  // 中断要求の状態
  volatile bool breaking;
  // 中止要求の状態
  volatile bool aborting;
  // 中止メソッドを呼び出すためのデリゲート
  AbortMethod abortExecutables;
  // 12/5 カウントアップイベント
  AutoResetEvent counted;
  // ファイルエクスポート完了イベント
  ManualResetEvent exportFileReady;

  /// <summary>
  /// Defaults give an idle framework: each helper is a new empty IterationExecutable, and with
  /// MaxCount 0 and BreakingOnCount true, Iterate stops before its first pass until MaxCount is
  /// raised.
  /// </summary>
  public IterationFramework() {
    // 初期化
    initializer = new IterationExecutable();
    finalizer = new IterationExecutable();
    preprocessor = new IterationExecutable();
    postprocessor = new IterationExecutable();
    abortprocessor = new IterationExecutable();
    response = IterationExecutableResponse.Empty;
    count = 0;
    maxCount = 0;
    breakingOnCount = true;
    breakingOnResponse = true;
    targetingOnResponse = true;
    resetCountOnStart = true;
    deviceIDSupplement = String.Empty;
    remarks = String.Empty;
    target = String.Empty;
    waiterEnabled = false;
    waiter = new NullIterationWaiter();
    exportExcelEnabled = false;
    exportImageEnabled = false;
    exportParametersEnabled = false;
    breaking = false;
    aborting = false;
    // Starts at the check stage; Iterate assigns it again at every start.
    abortExecutables = new AbortMethod(AbortExecutables);
    // 走査回数の変更時に発火するイベント
    counted = new AutoResetEvent(false);
    // Unsignaled until ExportFileExecuted is called, so the first export wait blocks.
    exportFileReady = new ManualResetEvent(false);
  }

  /// <summary>
  /// Copies configuration: helpers are cloned through their own Clone, the waiter reference is the
  /// same object as the source's, so Break or Abort on either framework reaches it, and run state
  /// (response, count, flags, events) starts fresh.
  /// </summary>
  protected IterationFramework(IterationFramework x) {
    // 各プロパティを継承
    initializer = x.initializer.Clone();
    finalizer = x.finalizer.Clone();
    preprocessor = x.preprocessor.Clone();
    postprocessor = x.postprocessor.Clone();
    abortprocessor = x.abortprocessor.Clone();
    response = IterationExecutableResponse.Empty;
    count = 0;
    maxCount = x.maxCount;
    breakingOnCount = x.breakingOnCount;
    breakingOnResponse = x.breakingOnResponse;
    targetingOnResponse = x.targetingOnResponse;
    resetCountOnStart = x.resetCountOnStart;
    deviceIDSupplement = x.deviceIDSupplement;
    remarks = x.remarks;
    target = x.target;
    // 12/5 波形観察待ちの有効化の継承
    WaiterEnabled = x.WaiterEnabled;
    // 12/5 波形観察待ちを継承
    waiter = x.waiter;
    // 12/5 エクセルファイルエクスポートの有効化の継承
    exportExcelEnabled = x.exportExcelEnabled;
    // 12/5 画像ファイルエクスポートの有効化の継承
    exportImageEnabled = x.exportImageEnabled;
    // 12/5 パラメトリックファイルエクスポートの有効化の継承
    exportParametersEnabled = x.exportParametersEnabled;
    // 自クラス固有のフィールドは初期化
    breaking = false;
    aborting = false;
    // 走査回数の変更時に発火するイベント
    counted = new AutoResetEvent(false);
    exportFileReady = new ManualResetEvent(false);
  }

  /// <summary>
  /// The interface views return the same instances as the public properties and are XmlIgnore, so
  /// each executable is serialized once.
  /// </summary>
  [XmlIgnore]
  IIterationExecutable IIterationFramework.Initializer {
    get { return initializer;  }
  }

  public IterationExecutable Initializer {
    get { return initializer; }
    // Null becomes a new IterationExecutable, as in the other four setters, so the helper fields
    // are never null when Execute and the abort checks use them.
    set { initializer = value == null ? new IterationExecutable() : value; }
  }

  [XmlIgnore]
  IIterationExecutable IIterationFramework.Finalizer {
    get { return finalizer; }
  }

  public IterationExecutable Finalizer {
    get { return finalizer; }
    set { finalizer = value == null ? new IterationExecutable() : value; }
  }

  [XmlIgnore]
  IIterationExecutable IIterationFramework.Preprocessor {
    get { return preprocessor; }
  }

  public IterationExecutable Preprocessor {
    get { return preprocessor; }
    set { preprocessor = value == null ? new IterationExecutable() : value; }
  }

  [XmlIgnore]
  IIterationExecutable IIterationFramework.Postprocessor {
    get { return postprocessor; }
  }

  public IterationExecutable Postprocessor {
    get { return postprocessor; }
    set { postprocessor = value == null ? new IterationExecutable() : value; }
  }

  [XmlIgnore]
  IIterationExecutable IIterationFramework.Abortprocessor {
    get { return abortprocessor; }
  }

  public IterationExecutable Abortprocessor {
    get { return abortprocessor; }
    set { abortprocessor = value == null ? new IterationExecutable() : value; }
  }

  [XmlIgnore]
  public int Count {
    get { return count; }
    set {
      // Negative values clamp to 0, and every assignment signals Counted, even when the value is
      // unchanged.
      count = value < 0 ? 0 : value;
      // 12/6 カウントアップ時にイベントを発火させる。
      Counted.Set();
    }
  }

  /// <summary>
  /// AutoResetEvent: each Set releases one waiting thread and resets, so a watcher that falls
  /// behind sees several count changes as one signal.
  /// </summary>
  [XmlIgnore]
  public AutoResetEvent Counted {
    get { return counted; }
  }

  public int MaxCount {
    get { return maxCount; }
    // Negative limits clamp to 0. With BreakingOnCount set, a limit of 3 and the count reset to 0,
    // Iterate runs passes at counts 0, 1 and 2, provided each pass advances the count through
    // CountUp or Count; Iterate itself never increments it.
    set {
      maxCount = value < 0 ? 0 : value;
    }
  }

  /// <summary>
  /// When false, Iterate ignores MaxCount and stops only on a breaking response, a waiter break,
  /// Break, Abort or an exception.
  /// </summary>
  public bool BreakingOnCount {
    get { return breakingOnCount; }
    set { breakingOnCount = value; }
  }

  /// <summary>
  /// When false, the Breaking flag of helper responses is ignored after the initializer,
  /// preprocessor and postprocessor.
  /// </summary>
  public bool BreakingOnResponse {
    get { return breakingOnResponse; }
    set { breakingOnResponse = value; }
  }

  /// <summary>
  /// When true, a non-empty Target in a helper's response replaces Target as soon as that helper
  /// exits.
  /// </summary>
  public bool TargetingOnResponse {
    get { return targetingOnResponse; }
    set { targetingOnResponse = value; }
  }

  /// <summary>
  /// When true, Iterate sets the count to minCount (0) at start; when false, counting continues
  /// from the previous run.
  /// </summary>
  public bool ResetCountOnStart {
    get { return resetCountOnStart; }
    set { resetCountOnStart = value; }
  }

  public string DeviceIDSupplement {
    // 12/5 monitorでロック
    get {
      lock (deviceIDSupplement) {
        return deviceIDSupplement;
      }
    }
    set {
      lock (deviceIDSupplement) {
        // Null is stored as String.Empty, so readers always get a string.
        deviceIDSupplement = value == null ? String.Empty : value;
      }
    }
  }

  public string Remarks {
    // 12/5 monitorでロック
    get {
      lock (remarks) {
        return remarks;
      }
    }
    set {
      lock (remarks) {
        remarks = value == null ? String.Empty : value;
      }
    }
  }

  public string Target {
    // 12/5 monitorでロック
    get {
      lock (target) {
        return target;
      }
    }
    set {
      lock (target) {
        // Execute also writes this field when a helper's response carries a target.
        target = value == null ? String.Empty : value;
      }
    }
  }

  // 12/05 エクセルファイルエクスポート
  public bool ExportExcelEnabled {
    get { return exportExcelEnabled; }
    set { exportExcelEnabled = value; }
  }

  // 12/05 画像ファイルエクスポート
  public bool ExportImageEnabled {
    get { return exportImageEnabled; }
    set { exportImageEnabled = value; }
  }

  // 12/05 パラメトリックファイルエクスポート
  public bool ExportParametersEnabled {
    get { return exportParametersEnabled; }
    set { exportParametersEnabled = value; }
  }

  [XmlIgnore]
  public bool WaiterAvailable {
    get {
      // True only for the three models listed; any other configured model reports the waiter as
      // unavailable.
      switch (ConfigurationManager.Configuration.QuerySpaModel()) {
        case Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.Agb1500:
        case Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.Agb1500_FourChannel:
        case Agilent.B1500.Instrumentation.Configuration.ServiceInterface.SpaModel.Agb1500_GnduByPass:
          return true;
        default:
          return false;
      }
    }
  }

  // 12/5 波形観察待ち
  [XmlIgnore]
  bool IIterationFramework.WaiterEnabled {
    get { return waiterEnabled;  }
    set { waiterEnabled = value; }
  }

  /// <summary>
  /// Only this flag decides whether Iterate consults the waiter; WaiterAvailable is not checked
  /// there.
  /// </summary>
  public bool WaiterEnabled {
    get { return waiterEnabled;  }
    set { waiterEnabled = value; }
  }

  [XmlIgnore]
  IIterationWaiter IIterationFramework.Waiter {
    get { return waiter;  }
    set { waiter = value; }
  }

  /// <summary>
  /// Not null-checked; the constructor starts with a NullIterationWaiter, and Break and Abort call
  /// the waiter unconditionally.
  /// </summary>
  [XmlIgnore]
  public IIterationWaiter Waiter {
    get { return waiter; }
    set { waiter = value; }
  }

  // 12/5 継承したインスタンスを生成
  public IterationFramework Clone() {
    return new IterationFramework(this);
  }

  // 12/5 引数がないCloneを定義
  object ICloneable.Clone() {
    return Clone();
  }

  // 12/5 カウントをゼロにリセット
  public void ResetCount() {
    // Goes through SetCount, so Counted is signaled.
    SetCount(0);
  }

  // 12/5 カウントを1増やした値を返却
  public int CountUp() {
    // Increments without the Count setter's clamp and signals Counted; a count of 3 returns 4.
    ++count;
    Counted.Set();
    return count;
  }

  /// <summary>
  /// Requires a non-null method. The do/while(false) body runs once, and its finally clears
  /// response whether the run ends by return, break or exception. Failure is reported only by
  /// IterationAbortedException: on abort, on a false return or on an NlsException from the method.
  /// </summary>
  public void Iterate(Method method) {
    Throw.ForNull(method);
    response = IterationExecutableResponse.Empty;
    // ファンクションを実行して走査
    breaking = false;
    aborting = false;
    // Each run starts with the check-stage abort delegate, so an earlier switch to forced killing
    // does not carry over.
    abortExecutables = new AbortMethod(AbortExecutables);
    // Drops any export signal left from before the run, so the first wait needs a fresh
    // notification.
    exportFileReady.Reset();
    do {
      // The start reset matters: without it, a second Iterate with the count already at MaxCount
      // would end before its first pass.
      try {
        // 開始前に走査回数をリセット
        if (resetCountOnStart) { SetCount(minCount); }
        Execute(initializer);
        // An initializer that asks to break skips the loop and the finalizer; the finally still
        // clears the response.
        if (breakingOnResponse && response.Breaking) { return; }
        // 12/5 波形待ちの有効化
        if (waiterEnabled) waiter.Reset();
        // Break takes effect at the next check of this condition. The waiter above is reset once
        // for the whole run, not per pass.
        while (!breaking) {
          // Checked before each pass, so with MaxCount 0 no pass runs.
          if (breakingOnCount && count >= maxCount) { break; }
          Execute(preprocessor);
          if (breakingOnResponse && response.Breaking) { break; }
          // Execute skips the preprocessor while aborting, and kills it if the abort comes while
          // it runs, so this check catches an abort that arrived while no helper was running.
          if (aborting) {
            // 12/5 中断処理
            Execute(abortprocessor);
            throw new IterationAbortedException();
          }
          // 波形取得待ちによる中断要求
          bool wantBreak = false;
          // wantBreak defers the waiter's stop request until after the postprocessor has run for
          // this pass.
          try {
            if (waiterEnabled) {
              // 波形取得待ちの結果に応じてメソッドを呼び出し
              switch (waiter.Waiting()) {
                // Action.Method runs the method. BreakMethod skips it and ends the loop after this
                // pass. Any other action skips the method and keeps looping.
                case IterationWaiter.Action.Method:
                  ThrowIfFalse(method);
                  break;
                case IterationWaiter.Action.BreakMethod:
                  wantBreak = true;
                  break;
                default:
                  break;
              }
            } else {
              ThrowIfFalse(method);
            }
          // 12/5 中断処理
          } catch (FalseReturnException) {
            // A false return runs the abort processor before aborting the run.
            Execute(abortprocessor);
            throw new IterationAbortedException();
          } catch (NlsException e) {
            // An NlsException aborts without running the abort processor and is passed to the new
            // exception.
            throw new IterationAbortedException(e);
          }
          // Runs even when the waiter asked to stop in this pass.
          Execute(postprocessor);
          // 12/5 エクスポートが有効の場合はファイルエクスポート完了を待つ
          if (exportExcelEnabled
            || exportImageEnabled
            || exportParametersEnabled) {
            // Waits with no timeout, so the loop stays here until ExportFileExecuted is called;
            // Break and Abort do not release it.
            exportFileReady.WaitOne();
            // Manual reset, so the next pass needs a new notification.
            exportFileReady.Reset();
          }

          // 応答による中断、または波形取得待ちによる中断
          if ((breakingOnResponse && response.Breaking) || wantBreak) { break; }
        }
        // Reached after a break while aborting is set, for example when Break and Abort both
        // arrive between passes.
        if (aborting) {
          // 12/5 中断時の処理
          Execute(abortprocessor);
        }
        // During an abort, Execute returns at once for anything but the abort processor, so the
        // finalizer is skipped.
        Execute(finalizer);
      // 12/5 メソッドの応答を初期化
      } finally {
        // The response is cleared on every exit path, including exceptions.
        response = IterationExecutableResponse.Empty;
      }
    } while (false);
  }

  /// <summary>
  /// Repeats only the method: no helpers, no count limit and no waiter. It ends normally only
  /// through Break; an abort, a false return or an NlsException raises IterationAbortedException,
  /// and the abort processor never runs here.
  /// </summary>
  public void IterateForever(Method method) {
    Throw.ForNull(method);
    response = IterationExecutableResponse.Empty;
    // ファンクションを実行して走査
    breaking = false;
    aborting = false;
    exportFileReady.Reset();
    // aborting is checked once per pass, before the method, so an Abort during the method takes
    // effect after it returns and after any export wait ends.
    while (!breaking) {
      // 12/5 中止要求が有効の場合は中止処理
      if (aborting) { throw new IterationAbortedException(); }
      try {
        // メソッド実行
        ThrowIfFalse(method);
        // 12/05 ファイルエクスポートの完了を待つ
        if (exportExcelEnabled
          || exportImageEnabled
          || exportParametersEnabled) {
          exportFileReady.WaitOne();
          exportFileReady.Reset();
        }
      // 12/5 メソッドがfalseを返した場合は中断
      } catch (FalseReturnException) {
        throw new IterationAbortedException();
      // 12/5 メソッドのExecuteに例外
      } catch (NlsException e) {
        throw new IterationAbortedException(e);
      }
    }
  }

  // 12/5 中断要求ON
  public void Break() {
    // The loop sees the flag at its next check; a helper already running is waited for until it
    // exits, not killed.
    breaking = true;
    waiter.Break();
  }

  // 12/5 中止シーケンス開始 ファンクションは強制停止するAbortExecutables
  public void Abort() {
    // The flag is set before the waiter and delegate calls, so a polling Execute kills its helper
    // at its next poll.
    aborting = true;
    waiter.Abort();
    // The first call only checks for helpers still running and switches the delegate to a forced
    // kill, so killing happens on a later Abort call, which the console makes when aborted again.
    // Execute's own poll kills a running helper only after the helper has closed its output.
    abortExecutables();
  }

  // 12/6 メソッド実行
  private void Execute(IterationExecutable executable) {
    // executable.Pathが空の場合は，Execute終了
    if (executable.Path.Length == 0) { return; }
    // 中止要求中は，中断処理ファンクション以外を実行しない
    if (aborting && abortprocessor != executable) { return; }
    // Start is reached only after both skip checks have passed.
    executable.Start();
    // Each WaitForExit call waits up to pollingSpan and may update the shared response through the
    // ref argument; that response then drives the caller's break checks.
    do {
      // 12/5 プロセス待機し，メソッドからの復帰ステートを監視
      if (executable.WaitForExit(pollingSpan, ref response)) {
        // 12/5 ターゲットがあれば代替ターゲットを更新．次の測定時によって測定が変化
        if (targetingOnResponse && response.Target.Length > 0) {
          // Locks the current target string, as the Target property does.
          lock (target) { target = response.Target; }
        }
        // Returns as soon as the helper exits, even while aborting, so the abort processor always
        // finishes normally.
        return;
      }
      // 中止要求があるまで待機を続ける
      // The abort processor itself runs during an abort, so it is waited for until it exits.
    } while (!aborting || executable == abortprocessor);
    // The kill is attempted, a failing kill is ignored, and the run is then aborted by exception.
    try {
      executable.Kill();
    } catch {
    }
    throw new IterationAbortedException();
  }

  // 12/5 引数に指定した値を走査回数プロパティの値としてセット
  private void SetCount(int count) {
    // No clamp here; callers pass 0 or minCount.
    this.count = count;
    Counted.Set();
  }

  // メソッドがfalseを返した場合は例外をスロー
  private static void ThrowIfFalse(Method method) {
    // Turns a false return into an exception, so Iterate and IterateForever handle it in the same
    // catch as other failures.
    if (!method()) { throw new FalseReturnException(); }
  }

  // 終了していないプロセスがあれば，中止メソッドを強制停止に切り替え
  private void AbortExecutables() {
    // The abort processor is not among the four checked, so a running abort processor never
    // triggers the switch to forced killing.
    if (!(initializer.HasExited
        && preprocessor.HasExited
        && postprocessor.HasExited
        && finalizer.HasExited)) {
      abortExecutables = new AbortMethod(ForceAbortExecutables);
    }
  }

  /// <summary>
  /// Force-kills each of the four main helpers that has not exited; the abort processor is left
  /// running.
  /// </summary>
  private void ForceAbortExecutables() {
    // 12/5 中止時に，初期化メソッドがexitしていなければ強制停止
    if (!initializer.HasExited) { initializer.KillForce(); }
    // 12/5 同 preproc
    if (!preprocessor.HasExited) { preprocessor.KillForce(); }
    // 12/5 同 postproc
    if (!postprocessor.HasExited) { postprocessor.KillForce(); }
    if (!finalizer.HasExited) { finalizer.KillForce(); }
  }

  // エクスポート完了通知
  public void ExportFileExecuted() {
    // Releases the export wait in Iterate or IterateForever. A signal given while no wait is
    // pending stays set until the next wait or a run start resets it.
    exportFileReady.Set();
  }

  /// <summary>
  /// Private marker for a false method return, caught only inside this class.
  /// </summary>
  private class FalseReturnException : ApplicationException {

    public FalseReturnException() {}

  }

  /// <summary>
  /// Points to AbortExecutables or ForceAbortExecutables; Abort invokes whichever is current.
  /// </summary>
  private delegate void AbortMethod();

  /// <summary>
  /// One pass of work; returning false aborts the iteration.
  /// </summary>
  public delegate bool Method();

}

}
