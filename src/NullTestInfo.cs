/*
 * Null-object ITestInfo: it reports a count of 0 and empty strings, ignores every assignment, and
 * keeps one fixed Thermometer.
 */
using System;

namespace Agilent.B1500.Test.Bench {

public class NullTestInfo : ITestInfo {
  // 12/5 ITestInfoを実装したインスタンス

  // 12/5 外部デバイスサーマルチャンバ用
  Thermometer thermometer = new Thermometer();

  // 12/5 走査回数
  public int Count {
    get { return 0; }
  }

  // 12/5 デバイスIDの補足
  public string DeviceIDSupplement {
    get { return String.Empty; }
    set {}
  }

  // 12/5 備考
  public string Remarks {
    get { return String.Empty; }
    set {}
  }

  // 12/5 ターゲット（多条件測定で使用）
  public string Target {
    get { return String.Empty; }
    set {}
  }

  public void ResetCount() {}

  /// <summary>
  /// Returns 1 without storing anything, so Count stays 0.
  /// </summary>
  public int CountUp() { return 1; }

  public Thermometer Thermometer {
    get { return thermometer; }
    set {}
  }

}

}
