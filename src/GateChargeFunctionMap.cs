/*
 * Exposes a gate-charge measurement to a string-keyed interface. Callers read or write scalar
 * items, read result arrays, and run named operations, each picked by a path-like key constant
 * defined in the nested classes. Every key resolves through a switch to a property or method of
 * the measurement behind GateChargeAdapterPresetManager.Control, except the gating adjustment
 * items, which live on the static GateChargeLoadAdjustment. All public entry points serialize on
 * one lock, and all except GetAdapter first require the adapter configuration to be applied. A
 * failed Perform does not throw; it parks the operation exception, and a later
 * ThrowPendingException call rethrows it when throwing is enabled.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;
using Agilent.B1500.Instrumentation.Models.AgB1500A.Functions;
using DM = Agilent.B1500.DataModels;
using Pr = Agilent.B1500.Instrumentation.Models.AgB1500A.Primitives;

namespace Agilent.B1500.Test.Bench
{
    /// <summary>gate charge DLL用UI項目定義。</summary>
    public static class GateChargeFunctionMap
    {
        /// <summary>適用済みの Gate Charge Adapter の名称を獲得する。</summary>
        public static string GetAdapter()
        {
            // The lock is taken here too, but unlike the other entry points the Applied check is
            // skipped, so the adapter name can be read before the configuration has been applied.
            lock (sync)
            {
                return Qg.Adapter.ToModelName();
            }
        }

        /// <summary>既定のインスツルメンテーションにおける指定した名前の項目の値を獲得する。</summary>
        public static DM::QualifiedDoubleBase Get(string name)
        {
            // A null name is rejected before the lock is taken, so an invalid call never waits on
            // another thread.
            Throw.ForNull(name);
            lock (sync)
            {
                // The Applied check runs inside the lock, so the check and the read that follows
                // see the same control state.
                AssertApplied();
                var q = GetByName(name);
                // Values that already derive from QualifiedDoubleBase are returned as they are.
                // Any other IQualifiedDouble, such as the integral 1/0 values made for boolean
                // items, is wrapped in a new QualifiedDouble so the caller always gets the base
                // type.
                return q is DM::QualifiedDoubleBase ? q as DM::QualifiedDoubleBase : new DM::QualifiedDouble(q);
            }
        }

        /// <summary>既定のインスツルメンテーションにおける指定した名前の項目に値を設定し、応答コードを獲得する。</summary>
        public static int Set(string name, DM::IQualifiedDouble value)
        {
            // Both the key and the value must be non-null. The value is then passed on to the
            // measurement without any check of its range or unit.
            Throw.ForNull(name);
            Throw.ForNull(value);
            lock (sync)
            {
                AssertApplied();
                // On success the result is always 0, because SetByName has no other return path.
                // An unknown or read-only key throws ArgumentException instead of returning a
                // code.
                return SetByName(name, value);
            }
        }

        /// <summary>既定のインスツルメンテーションにおける指定した名前の項目の配列を獲得する。</summary>
        public static DM::QualifiedDoubleVectorCollection List(string name)
        {
            Throw.ForNull(name);
            lock (sync)
            {
                AssertApplied();
                // The single array from ListByName is wrapped as the only row of a new collection.
                // A caller therefore reads row 0 to get the series.
                return new DM::QualifiedDoubleVectorCollection(
                    new DM::IQualifiedDouble[][] { ListByName(name) });
            }
        }

        /// <summary>指定した名前の操作を実行し、応答を獲得する。</summary>
        public static bool Perform(string name, Func<bool> aborting, Func<string> targeting)
        {
            Throw.ForNull(name);
            // The try sits inside the lock, so the catch and the write to pendingException run
            // while the lock is still held and cannot race with ThrowPendingException.
            lock (sync) try
            {
                AssertApplied();
                // Only GateChargeOperationException is caught below. An ArgumentException for an
                // unknown key, and any other exception type, propagates to the caller unchanged.
                return PerformByName(name, aborting, targeting);
            }
            catch (Pr.ServiceInterface.GateChargeOperationException e)
            {
                // Only the most recent failure is kept. A second failing Perform before
                // ThrowPendingException replaces the earlier exception.
                pendingException = e;
                // False here means the operation failed with a parked exception. PerformByName can
                // also return false on its own, so callers check ThrowPendingException to tell the
                // two cases apart.
                return false;
            }
        }

        /// <summary>制御インスツルメントに対するエラー処理を実施する。</summary>
        /// <returns>
        /// throwingException が <c>false</c> なら <c>false</c>。
        /// あるいは例外が保留されていないなら <c>true</c> を返す。そうでなければ例外を生じる。
        /// </returns>
        public static bool ThrowPendingException()
        {
            lock (sync)
            {
                // While throwing is disabled, any parked exception is left in place and false is
                // returned. Re-enabling through the Throwing key clears it, in SetByName.
                if (!throwingException) return false;
                // True means throwing is enabled and nothing is parked, so the last Perform did
                // not end in a caught operation exception.
                if (pendingException == null) return true;
                try
                {
                    // The stored exception object is thrown as is, so the caller receives the same
                    // type and message that Perform caught.
                    throw pendingException;
                }
                finally
                {
                    // The field is cleared in finally so the exception is delivered once. An
                    // immediate second call returns true.
                    pendingException = null;
                }
            }
        }

        #region private

        /// <summary>
        /// Maps each readable key to its current value. Boolean settings (AutoRouting,
        /// CurrentLoading, Throwing) are reported as integral 1 or 0. Correction, extraction and
        /// derived keys appear only here and not in SetByName, so they are read-only. Any unlisted
        /// key, including array keys meant for List, throws ArgumentException.
        /// </summary>
        private static DM::IQualifiedDouble GetByName(string name)
        {
            switch (name)
            {
                // 基本のゲート特性
                case DUT.VgsTh:                                 return Qg.Dut.VgsTh;
                case DUT.Rg:                                    return Qg.Dut.Rg;
                // AutoRouting is queried from the adapter on every read rather than cached. It has
                // no case in SetByName, so writing it fails.
                case DUT.AutoRouting:                           return new DM::IntegralQualifiedDouble(Qg.Adapter.AutoRouting() ? 1 : 0);

                // スイッチング特性の測定および連動した抽出の条件
                case Switching.VdsOff:                          return Qg.Switching.VdsOff;
                case Switching.IdOn:                            return Qg.Switching.IdOn;
                case Switching.VgsOff:                          return Qg.Switching.VgsOff;
                case Switching.VgsOn:                           return Qg.Switching.VgsOn;

                // ハイカレント
                case HighCurrent.Drive.CurrentLoading:          return new DM::IntegralQualifiedDouble(Qg.HighCurrent.CurrentLoading ? 1 : 0);
                case HighCurrent.Drive.Ig:                      return Qg.HighCurrent.Drive.Ig;
                case HighCurrent.Drive.RgExt:                   return Qg.HighCurrent.Drive.RgExt;
                case HighCurrent.Drive.VgsStartOffset:          return Qg.HighCurrent.Drive.VgsStartOffset;
                case HighCurrent.Drive.VgsStopOffset:           return Qg.HighCurrent.Drive.VgsStopOffset;
                case HighCurrent.Drive.VdsDelay:                return Qg.HighCurrent.Drive.VdsDelay;
                case HighCurrent.Drive.VgsDelay:                return Qg.HighCurrent.Drive.VgsDelay;
                case HighCurrent.Drive.OnPeriod:                return Qg.HighCurrent.Drive.OnPeriod;

                // ハイカレント ゲート電荷
                case HighCurrent.Drive.Load.VgsOff:             return Qg.HighCurrent.Drive.LoadVgsOff;
                case HighCurrent.Drive.Load.VgsOn:              return Qg.HighCurrent.Drive.LoadVgsOn;
                case HighCurrent.Drive.Load.Ig:                 return Qg.HighCurrent.Drive.LoadIg;
                case HighCurrent.Drive.Load.Vgs:                return Qg.HighCurrent.Drive.LoadVgs;
                // The key named Load/V reads the measurement's BiasVds property. The same pairing
                // is used in SetByName.
                case HighCurrent.Drive.Load.V:                  return Qg.HighCurrent.Drive.BiasVds;

                // ハイカレント 調整
                case HighCurrent.Drive.Load.Gating.IdOnErrorRatio:      return Pr.GateChargeLoadAdjustment.IdOnErrorRatio;
                // The five gating items are read from the static GateChargeLoadAdjustment rather
                // than through Qg. Their values therefore do not change when the preset manager
                // switches to another control.
                case HighCurrent.Drive.Load.Gating.ApertureRatio:       return Pr.GateChargeLoadAdjustment.ApertureRatio;
                case HighCurrent.Drive.Load.Gating.GatingResolution:    return Pr.GateChargeLoadAdjustment.GatingResolution;
                case HighCurrent.Drive.Load.Gating.GatingDivision:      return Pr.GateChargeLoadAdjustment.GatingDivision;
                case HighCurrent.Drive.Load.Gating.MaxRecursion:        return Pr.GateChargeLoadAdjustment.MaxRecursion;

                // ハイボルテージ
                case HighVoltage.Drive.Ig:                      return Qg.HighVoltage.Drive.Ig;
                case HighVoltage.Drive.RgExt:                   return Qg.HighVoltage.Drive.RgExt;
                case HighVoltage.Drive.VgsStartOffset:          return Qg.HighVoltage.Drive.VgsStartOffset;
                case HighVoltage.Drive.VgsStopOffset:           return Qg.HighVoltage.Drive.VgsStopOffset;
                case HighVoltage.Drive.VgsDelay:                return Qg.HighVoltage.Drive.VgsDelay;
                case HighVoltage.Drive.OnPeriod:                return Qg.HighVoltage.Drive.OnPeriod;

                // ハイカレント 抽出条件
                case HighCurrent.Extraction.JESD24_2.VgsPl:     return Qg.HighCurrent.Jesd24_2Extraction.VgsPl;
                // The JESD24-2 extraction items have no setter case, so they can only be read.
                case HighCurrent.Extraction.JESD24_2.Qgs:       return Qg.HighCurrent.Jesd24_2Extraction.Qgs;
                case HighCurrent.Extraction.JESD24_2.Qgd:       return Qg.HighCurrent.Jesd24_2Extraction.Qgd;
                case HighCurrent.Extraction.JESD24_2.QgTh:      return Qg.HighCurrent.Jesd24_2Extraction.QgTh;
                case HighCurrent.Extraction.JESD24_2.QgOn:      return Qg.HighCurrent.Jesd24_2Extraction.QgOn;
                case HighCurrent.Extraction.JESD24_2.S1:        return Qg.HighCurrent.Jesd24_2Extraction.S1;
                case HighCurrent.Extraction.JESD24_2.S2:        return Qg.HighCurrent.Jesd24_2Extraction.S2;
                case HighCurrent.Extraction.JESD24_2.C1:        return Qg.HighCurrent.Jesd24_2Extraction.C1;
                case HighCurrent.Extraction.JESD24_2.C2:        return Qg.HighCurrent.Jesd24_2Extraction.C2;

                // ハイボルテージ 抽出条件
                case HighVoltage.Extraction.JESD24_2.VgsPl:     return Qg.HighVoltage.Jesd24_2Extraction.VgsPl;
                case HighVoltage.Extraction.JESD24_2.Qgs:       return Qg.HighVoltage.Jesd24_2Extraction.Qgs;
                case HighVoltage.Extraction.JESD24_2.Qgd:       return Qg.HighVoltage.Jesd24_2Extraction.Qgd;
                case HighVoltage.Extraction.JESD24_2.QgTh:      return Qg.HighVoltage.Jesd24_2Extraction.QgTh;
                case HighVoltage.Extraction.JESD24_2.QgOn:      return Qg.HighVoltage.Jesd24_2Extraction.QgOn;
                case HighVoltage.Extraction.JESD24_2.S1:        return Qg.HighVoltage.Jesd24_2Extraction.S1;
                case HighVoltage.Extraction.JESD24_2.S2:        return Qg.HighVoltage.Jesd24_2Extraction.S2;
                case HighVoltage.Extraction.JESD24_2.C1:        return Qg.HighVoltage.Jesd24_2Extraction.C1;
                case HighVoltage.Extraction.JESD24_2.C2:        return Qg.HighVoltage.Jesd24_2Extraction.C2;

                // 複数の測定に共通
                case Derived.VdsOff:                            return Qg.Derived.VdsOff;
                // The Derived items combine several measurements and, like the extraction items,
                // have no setter case.
                case Derived.IdOn:                              return Qg.Derived.IdOn;
                case Derived.Extraction.JESD24_2.VgsPl:         return Qg.Derived.Jesd24_2Extraction.VgsPl;
                case Derived.Extraction.JESD24_2.Qgs:           return Qg.Derived.Jesd24_2Extraction.Qgs;
                case Derived.Extraction.JESD24_2.Qgd:           return Qg.Derived.Jesd24_2Extraction.Qgd;
                case Derived.Extraction.JESD24_2.QgTh:          return Qg.Derived.Jesd24_2Extraction.QgTh;
                case Derived.Extraction.JESD24_2.QgOn:          return Qg.Derived.Jesd24_2Extraction.QgOn;
                case Derived.Extraction.JESD24_2.S1:            return Qg.Derived.Jesd24_2Extraction.S1;
                case Derived.Extraction.JESD24_2.S2:            return Qg.Derived.Jesd24_2Extraction.S2;
                case Derived.Extraction.JESD24_2.C1:            return Qg.Derived.Jesd24_2Extraction.C1;
                case Derived.Extraction.JESD24_2.C2:            return Qg.Derived.Jesd24_2Extraction.C2;

                // ハイカレント 補正
                case HighCurrent.Correction.OpenC:              return Qg.HighCurrent.Correction.OpenC;
                // The open and short correction values can be read through this map but not
                // written through it.
                case HighCurrent.Correction.ShortR:             return Qg.HighCurrent.Correction.ShortR;

                // ハイボルテージ 補正
                case HighVoltage.Correction.OpenC:              return Qg.HighVoltage.Correction.OpenC;
                case HighVoltage.Correction.ShortR:             return Qg.HighVoltage.Correction.ShortR;

                // 例外処理
                case ExceptionHandling.Throwing:                return new DM::IntegralQualifiedDouble(throwingException ? 1 : 0);

                // The unknown key itself becomes the exception message, which shows the caller
                // which name failed to match.
                default:                                        throw new ArgumentException(name);
            }
        }

        /// <summary>
        /// Writes one setting and returns 0. The value object is handed to the measurement as
        /// given. The boolean keys instead take only the truth of value.Value, not the whole
        /// qualified value.
        /// </summary>
        private static int SetByName(string name, DM::IQualifiedDouble value)
        {
            switch (name)
            {
                // 基本のゲート特性
                case DUT.VgsTh:                 Qg.Dut.VgsTh = value; break;
                case DUT.Rg:                    Qg.Dut.Rg = value; break;

                // スイッチング特性の測定条件
                case Switching.VdsOff:          Qg.Switching.VdsOff = value; break;
                case Switching.IdOn:            Qg.Switching.IdOn = value; break;
                case Switching.VgsOff:          Qg.Switching.VgsOff = value; break;
                case Switching.VgsOn:           Qg.Switching.VgsOn = value; break;

                // ハイカレント
                case HighCurrent.Drive.CurrentLoading:
                    // Any value other than exactly 0.0 turns current loading on. For example, 0.5
                    // gives true, and NaN also gives true because NaN == 0.0 is false.
                    Qg.HighCurrent.CurrentLoading = !(value.Value == 0.0); break;
                case HighCurrent.Drive.Ig:
                    Qg.HighCurrent.Drive.Ig = value; break;
                case HighCurrent.Drive.RgExt:
                    Qg.HighCurrent.Drive.RgExt = value; break;
                case HighCurrent.Drive.VgsStartOffset:
                    Qg.HighCurrent.Drive.VgsStartOffset = value; break;
                case HighCurrent.Drive.VgsStopOffset:
                    Qg.HighCurrent.Drive.VgsStopOffset = value; break;
                case HighCurrent.Drive.VdsDelay:
                    Qg.HighCurrent.Drive.VdsDelay = value; break;
                case HighCurrent.Drive.VgsDelay:
                    Qg.HighCurrent.Drive.VgsDelay = value; break;
                case HighCurrent.Drive.OnPeriod:
                    Qg.HighCurrent.Drive.OnPeriod = value; break;

                // ハイカレント ゲート電荷
                case HighCurrent.Drive.Load.VgsOff:
                    Qg.HighCurrent.Drive.LoadVgsOff = value; break;
                case HighCurrent.Drive.Load.VgsOn:
                    Qg.HighCurrent.Drive.LoadVgsOn = value; break;
                case HighCurrent.Drive.Load.Ig:
                    Qg.HighCurrent.Drive.LoadIg = value; break;
                case HighCurrent.Drive.Load.Vgs:
                    Qg.HighCurrent.Drive.LoadVgs = value; break;
                case HighCurrent.Drive.Load.V:
                    // Writing Load/V sets BiasVds, matching the read mapping in GetByName.
                    Qg.HighCurrent.Drive.BiasVds = value; break;

                // ハイカレント 調整
                case HighCurrent.Drive.Load.Gating.IdOnErrorRatio:
                    // These writes change static state shared by every control, not just the one
                    // currently returned by Qg.
                    Pr.GateChargeLoadAdjustment.IdOnErrorRatio = value; break;
                case HighCurrent.Drive.Load.Gating.ApertureRatio:
                    Pr.GateChargeLoadAdjustment.ApertureRatio = value; break;
                case HighCurrent.Drive.Load.Gating.GatingResolution:
                    Pr.GateChargeLoadAdjustment.GatingResolution = value; break;
                case HighCurrent.Drive.Load.Gating.GatingDivision:
                    Pr.GateChargeLoadAdjustment.GatingDivision = value; break;
                case HighCurrent.Drive.Load.Gating.MaxRecursion:
                    Pr.GateChargeLoadAdjustment.MaxRecursion = value; break;

                // ハイボルテージ
                case HighVoltage.Drive.Ig:
                    Qg.HighVoltage.Drive.Ig = value; break;
                case HighVoltage.Drive.RgExt:
                    Qg.HighVoltage.Drive.RgExt = value; break;
                case HighVoltage.Drive.VgsStartOffset:
                    Qg.HighVoltage.Drive.VgsStartOffset = value; break;
                case HighVoltage.Drive.VgsStopOffset:
                    Qg.HighVoltage.Drive.VgsStopOffset = value; break;
                case HighVoltage.Drive.VgsDelay:
                    Qg.HighVoltage.Drive.VgsDelay = value; break;
                case HighVoltage.Drive.OnPeriod:
                    Qg.HighVoltage.Drive.OnPeriod = value; break;

                // 例外処理
                case ExceptionHandling.Throwing:
                    // The assignment inside the if both stores the new flag and tests it. Turning
                    // throwing on discards any exception parked while it was off. Turning it off
                    // keeps the parked exception.
                    if (throwingException = !(value.Value == 0.0)) pendingException = null; break;

                // Keys that exist only in GetByName, such as AutoRouting or the extraction
                // results, also end up here and throw.
                default:                        throw new ArgumentException(name);
            }
            // This is reached only after a matching case, so a returned 0 always means the setting
            // was passed on.
            return 0;
        }

        /// <summary>
        /// Maps each array key to a result series of the measurement. The array is returned as the
        /// measurement yields it, with no wrapping at this level.
        /// </summary>
        private static DM::IQualifiedDouble[] ListByName(string name)
        {
            switch (name)
            {
                // ハイカレント タイムドメイン結果
                case HighCurrent.TimeDomain.Time:               return Qg.HighCurrent.TimeDomain.Time;
                case HighCurrent.TimeDomain.Vgs:                return Qg.HighCurrent.TimeDomain.Vgs;
                case HighCurrent.TimeDomain.Ig:                 return Qg.HighCurrent.TimeDomain.Ig;
                case HighCurrent.TimeDomain.Vds:                return Qg.HighCurrent.TimeDomain.Vds;
                case HighCurrent.TimeDomain.Id:                 return Qg.HighCurrent.TimeDomain.Id;

                // ハイカレント ゲート電荷 タイムドメイン結果
                case HighCurrent.TimeDomain.Load.Vgs:           return Qg.HighCurrent.TimeDomain.LoadVgs;
                case HighCurrent.TimeDomain.Load.Ig:            return Qg.HighCurrent.TimeDomain.LoadIg;

                // ハイボルテージ タイムドメイン結果
                case HighVoltage.TimeDomain.Time:               return Qg.HighVoltage.TimeDomain.Time;
                case HighVoltage.TimeDomain.Vgs:                return Qg.HighVoltage.TimeDomain.Vgs;
                case HighVoltage.TimeDomain.Ig:                 return Qg.HighVoltage.TimeDomain.Ig;
                case HighVoltage.TimeDomain.Vds:                return Qg.HighVoltage.TimeDomain.Vds;
                case HighVoltage.TimeDomain.Id:                 return Qg.HighVoltage.TimeDomain.Id;

                // ハイカレント チャージドメイン結果
                case HighCurrent.ChargeDomain.Qg:               return Qg.HighCurrent.ChargeDomain.Qg;
                case HighCurrent.ChargeDomain.Vgs:              return Qg.HighCurrent.ChargeDomain.Vgs;
                case HighCurrent.ChargeDomain.Vds:              return Qg.HighCurrent.ChargeDomain.Vds;
                case HighCurrent.ChargeDomain.Id:               return Qg.HighCurrent.ChargeDomain.Id;

                // ハイカレント チャージドメイン JESD24-2結果
                case HighCurrent.ChargeDomain.JESD24_2.Vgs:     return Qg.HighCurrent.ChargeDomain.Jesd24_2Vgs;

                // ハイボルテージ チャージドメイン結果
                case HighVoltage.ChargeDomain.Qg:               return Qg.HighVoltage.ChargeDomain.Qg;
                case HighVoltage.ChargeDomain.Vgs:              return Qg.HighVoltage.ChargeDomain.Vgs;
                case HighVoltage.ChargeDomain.Vds:              return Qg.HighVoltage.ChargeDomain.Vds;
                case HighVoltage.ChargeDomain.Id:               return Qg.HighVoltage.ChargeDomain.Id;

                // ハイボルテージ チャージドメイン JESD24-2結果
                case HighVoltage.ChargeDomain.JESD24_2.Vgs:     return Qg.HighVoltage.ChargeDomain.Jesd24_2Vgs;

                // 複数の測定に共通
                case Derived.ChargeDomain.Qg:                   return Qg.Derived.ChargeDomain.Qg;

                // 複数の測定に共通 JESD24-2結果
                case Derived.ChargeDomain.JESD24_2.Vgs:         return Qg.Derived.ChargeDomain.Jesd24_2Vgs;

                // ハイカレント ハイボルテージ混合の結果
                case Derived.ChargeDomain.HighCurrent.Vgs:      return Qg.Derived.ChargeDomain.HighCurrentVgs;
                case Derived.ChargeDomain.HighCurrent.Vds:      return Qg.Derived.ChargeDomain.HighCurrentVds;
                case Derived.ChargeDomain.HighCurrent.Id:       return Qg.Derived.ChargeDomain.HighCurrentId;
                case Derived.ChargeDomain.HighVoltage.Vgs:      return Qg.Derived.ChargeDomain.HighVoltageVgs;
                case Derived.ChargeDomain.HighVoltage.Vds:      return Qg.Derived.ChargeDomain.HighVoltageVds;
                case Derived.ChargeDomain.HighVoltage.Id:       return Qg.Derived.ChargeDomain.HighVoltageId;

                // Scalar keys are not accepted here, so passing a Get key to List throws
                // ArgumentException.
                default:                                        throw new ArgumentException(name);
            }
        }

        /// <summary>
        /// Runs the operation named by the key and returns the measurement's own success flag.
        /// Results it produces are then read back through Get and List.
        /// </summary>
        private static bool PerformByName(string name, Func<bool> aborting, Func<string> targeting)
        {
            // The abort and target callbacks are stored on the measurement before the key is
            // matched. They stay assigned after the call returns, and they stay assigned even when
            // the key turns out to be unknown.
            Qg.Aborting = aborting;
            Qg.Targeting = targeting;
            switch (name)
            {
                // ハイカレント
                case HighCurrent.Operation.Switching:                           return Qg.HighCurrent.MeasureSwitching();
                // ハイカレント JESD24-2
                case HighCurrent.Operation.JESD24_2.Extraction:                 return Qg.HighCurrent.ExtractJesd24_2();
                case HighCurrent.Operation.JESD24_2.Retrieval:                  return Qg.HighCurrent.RetrieveJesd24_2();

                // ハイボルテージ
                case HighVoltage.Operation.Switching:                           return Qg.HighVoltage.MeasureSwitching();
                // ハイボルテージ JESD24-2
                case HighVoltage.Operation.JESD24_2.Extraction:                 return Qg.HighVoltage.ExtractJesd24_2();
                case HighVoltage.Operation.JESD24_2.Retrieval:                  return Qg.HighVoltage.RetrieveJesd24_2();

                // 複数の測定に共通 JESD24-2
                case Derived.Operation.JESD24_2.Extraction:                     return Qg.Derived.ExtractJesd24_2();

                // An unknown operation key throws ArgumentException, which Perform does not catch.
                default: throw new ArgumentException(name);
            }
        }

        /// <summary>Gate Charge Function (Primitive) の Ui が担う ショートカット。 </summary>
        private static IGateChargeMeasurement Qg
        {
            // The control is looked up again on every access, so each Qg use follows whatever
            // control the preset manager holds at that moment.
            get { return GateChargeAdapterPresetManager.Control.Measurement; }
        }

        /// <summary>1項目様式の新規配列を生成する。</summary>
        private static DM::IQualifiedDouble[] ListOne(double sample = double.NaN)
        {
            return new DM::IQualifiedDouble[] { new DM::FullScaleQualifiedDouble(sample) };
        }

        /// <summary>Gate Charge Adapter が適用済みかどうかを判定し、適用されていなければ例外を生じる。</summary>
        private static void AssertApplied()
        {
            // The control is read once into a local, so the null test and the Applied test run on
            // the same object.
            var control = GateChargeAdapterPresetManager.Control;
            // No control at all counts as not applied, since Qg reads through the control.
            if (control == null || !control.Configurator.Applied)
            {
                // Get, Set, List and Perform raise this before touching any item, so no partial
                // read or write happens while the configuration is unapplied.
                throw new Pr.ServiceInterface.GateChargeAdapterConfigurationException();
            }
        }

        /// <summary>
        /// One lock guards both exception fields and serializes every call into the measurement
        /// made from this class.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Starts as true, so failures are reported through ThrowPendingException until a caller
        /// writes 0 to the Throwing key.
        /// </summary>
        private static bool throwingException = true;

        /// <summary>
        /// Holds the last GateChargeOperationException caught by Perform. It is null when nothing
        /// is waiting to be rethrown.
        /// </summary>
        private static Exception pendingException = null;

        /// <summary>
        /// Keys for device items. VgsTh and Rg can be read and written, while AutoRouting can only
        /// be read.
        /// </summary>
        public static class DUT
        {
            #region 基本のゲート特性

            public const string VgsTh = "DUT/VgsTh";
            public const string Rg = "DUT/Rg";
            public const string AutoRouting = "DUT/AutoRouting";

            #endregion
        }

        /// <summary>
        /// Keys for results that combine several measurements. All of them are read-only, through
        /// Get, through List, or through one Perform operation.
        /// </summary>
        public static class Derived
        {
            #region 複数の測定に共通

            public const string VdsOff = "Derived/VdsOff";
            public const string IdOn = "Derived/IdOn";

            /// <summary>
            /// Array keys for List. They give the combined charge axis and the high-current and
            /// high-voltage series placed on it.
            /// </summary>
            public static class ChargeDomain
            {
                public const string Qg = "Derived/ChargeDomain/Qg";

                public static class HighCurrent
                {
                    public const string Vgs = "Derived/ChargeDomain/HighCurrent/Vgs";
                    public const string Vds = "Derived/ChargeDomain/HighCurrent/Vds";
                    public const string Id = "Derived/ChargeDomain/HighCurrent/Id";
                }

                public static class HighVoltage
                {
                    public const string Vgs = "Derived/ChargeDomain/HighVoltage/Vgs";
                    public const string Vds = "Derived/ChargeDomain/HighVoltage/Vds";
                    public const string Id = "Derived/ChargeDomain/HighVoltage/Id";
                }

                public static class JESD24_2
                {
                    public const string Vgs = "Derived/ChargeDomain/JESD24_2/Vgs";
                }
            }

            /// <summary>
            /// Scalar keys for the combined JESD24-2 extraction results, readable through Get only.
            /// </summary>
            public static class Extraction
            {
                public static class JESD24_2
                {
                    public const string VgsPl = "Derived/Extraction/JESD24_2/VgsPl";
                    public const string Qgs = "Derived/Extraction/JESD24_2/Qgs";
                    public const string Qgd = "Derived/Extraction/JESD24_2/Qgd";
                    public const string QgTh = "Derived/Extraction/JESD24_2/QgTh";
                    public const string QgOn = "Derived/Extraction/JESD24_2/QgOn";
                    public const string S1 = "Derived/Extraction/JESD24_2/S1";
                    public const string S2 = "Derived/Extraction/JESD24_2/S2";
                    public const string C1 = "Derived/Extraction/JESD24_2/C1";
                    public const string C2 = "Derived/Extraction/JESD24_2/C2";
                }
            }

            /// <summary>
            /// The one combined operation key. It is handled only by Perform.
            /// </summary>
            public static class Operation
            {
                public static class JESD24_2
                {
                    public const string Extraction = "Derived/Operation/JESD24_2/Extraction";
                }
            }

            #endregion
        }

        /// <summary>
        /// Holds the key that switches parked-exception delivery on and off.
        /// </summary>
        public static class ExceptionHandling
        {
            #region 例外処理

            /// <summary>
            /// Reading this key gives 1 or 0. Writing a nonzero value enables throwing and clears
            /// any parked exception.
            /// </summary>
            public const string Throwing = "ExceptionHandling/Throwing";

            #endregion
        }

        /// <summary>
        /// Keys for the high-current measurement. They cover settings, correction values,
        /// extraction scalars, operations and result arrays, each valid only in the method whose
        /// switch lists it.
        /// </summary>
        public static class HighCurrent
        {
            #region ハイカレント
            /// <summary>
            /// Array keys for List on the charge axis. Their values come from the measurement's
            /// ChargeDomain.
            /// </summary>
            public static class ChargeDomain
            {
                public const string Qg = "HighCurrent/ChargeDomain/Qg";
                public const string Vgs = "HighCurrent/ChargeDomain/Vgs";
                public const string Vds = "HighCurrent/ChargeDomain/Vds";
                public const string Id = "HighCurrent/ChargeDomain/Id";

                public static class JESD24_2
                {
                    public const string Vgs = "HighCurrent/ChargeDomain/JESD24_2/Vgs";
                }
            }
            /// <summary>
            /// Read-only scalar keys for the correction values.
            /// </summary>
            public static class Correction
            {
                public const string OpenC = "HighCurrent/Correction/OpenC";
                public const string ShortR = "HighCurrent/Correction/ShortR";
            }
            /// <summary>
            /// Drive setting keys, readable and writable. They include VdsDelay and CurrentLoading,
            /// which the high-voltage group does not have.
            /// </summary>
            public static class Drive
            {
                public const string Ig = "HighCurrent/Drive/Ig";
                public const string RgExt = "HighCurrent/Drive/RgExt";
                public const string VgsStartOffset = "HighCurrent/Drive/VgsStartOffset";
                public const string VgsStopOffset = "HighCurrent/Drive/VgsStopOffset";
                public const string VdsDelay = "HighCurrent/Drive/VdsDelay";
                public const string VgsDelay = "HighCurrent/Drive/VgsDelay";
                public const string OnPeriod = "HighCurrent/Drive/OnPeriod";
                /// <summary>
                /// A boolean item exchanged as 1 or 0 through Get and Set.
                /// </summary>
                public const string CurrentLoading = "HighCurrent/Drive/CurrentLoading";

                /// <summary>
                /// Load setting keys. V maps to the measurement's BiasVds property, not to a
                /// property named after it.
                /// </summary>
                public static class Load
                {
                    public const string VgsOff = "HighCurrent/Drive/Load/VgsOff";
                    public const string VgsOn = "HighCurrent/Drive/Load/VgsOn";
                    public const string Ig = "HighCurrent/Drive/Load/Ig";
                    public const string Vgs = "HighCurrent/Drive/Load/Vgs";
                    public const string V = "HighCurrent/Drive/Load/V";

                    /// <summary>
                    /// These keys address the static GateChargeLoadAdjustment rather than the
                    /// current measurement.
                    /// </summary>
                    public static class Gating
                    {
                        public const string IdOnErrorRatio = "HighCurrent/Drive/Load/Gating/IdOnErrorRatio";
                        public const string ApertureRatio = "HighCurrent/Drive/Load/Gating/ApertureRatio";
                        public const string GatingResolution = "HighCurrent/Drive/Load/Gating/GatingResolution";
                        public const string GatingDivision = "HighCurrent/Drive/Load/Gating/GatingDivision";
                        public const string MaxRecursion = "HighCurrent/Drive/Load/Gating/MaxRecursion";
                    }
                }
            }
            /// <summary>
            /// Read-only JESD24-2 extraction result keys for the high-current side.
            /// </summary>
            public static class Extraction
            {
                public static class JESD24_2
                {
                    public const string VgsPl = "HighCurrent/Extraction/JESD24_2/VgsPl";
                    public const string Qgs = "HighCurrent/Extraction/JESD24_2/Qgs";
                    public const string Qgd = "HighCurrent/Extraction/JESD24_2/Qgd";
                    public const string QgTh = "HighCurrent/Extraction/JESD24_2/QgTh";
                    public const string QgOn = "HighCurrent/Extraction/JESD24_2/QgOn";
                    public const string S1 = "HighCurrent/Extraction/JESD24_2/S1";
                    public const string S2 = "HighCurrent/Extraction/JESD24_2/S2";
                    public const string C1 = "HighCurrent/Extraction/JESD24_2/C1";
                    public const string C2 = "HighCurrent/Extraction/JESD24_2/C2";
                }
            }
            /// <summary>
            /// Operation keys for Perform. Switching runs the measurement, and the JESD24-2 keys
            /// run extraction or retrieval.
            /// </summary>
            public static class Operation
            {
                public const string Switching = "HighCurrent/Operation/Switching";

                public static class JESD24_2
                {
                    public const string Extraction = "HighCurrent/Operation/JESD24_2/Extraction";
                    public const string Retrieval = "HighCurrent/Operation/JESD24_2/Retrieval";
                }
            }
            /// <summary>
            /// Array keys for List along the time axis. Only this group and not the high-voltage
            /// one has the Load series.
            /// </summary>
            public static class TimeDomain
            {
                public const string Time = "HighCurrent/TimeDomain/Time";
                public const string Vgs = "HighCurrent/TimeDomain/Vgs";
                public const string Ig = "HighCurrent/TimeDomain/Ig";
                public const string Vds = "HighCurrent/TimeDomain/Vds";
                public const string Id = "HighCurrent/TimeDomain/Id";

                public static class Load
                {
                    public const string Vgs = "HighCurrent/TimeDomain/Load/Vgs";
                    public const string Ig = "HighCurrent/TimeDomain/Load/Ig";
                }
            }
            #endregion

        }
        /// <summary>
        /// Keys for the high-voltage measurement. They follow the high-current layout but have no
        /// CurrentLoading, VdsDelay, Load or Gating items.
        /// </summary>
        public static class HighVoltage
        {
            #region ハイボルテージ
            public static class ChargeDomain
            {
                public const string Qg = "HighVoltage/ChargeDomain/Qg";
                public const string Vgs = "HighVoltage/ChargeDomain/Vgs";
                public const string Vds = "HighVoltage/ChargeDomain/Vds";
                public const string Id = "HighVoltage/ChargeDomain/Id";

                public static class JESD24_2
                {
                    public const string Vgs = "HighVoltage/ChargeDomain/JESD24_2/Vgs";
                }
            }
            public static class Correction
            {
                public const string OpenC = "HighVoltage/Correction/OpenC";
                public const string ShortR = "HighVoltage/Correction/ShortR";
            }
            /// <summary>
            /// Drive setting keys, all readable and writable through Get and Set.
            /// </summary>
            public static class Drive
            {
                public const string Ig = "HighVoltage/Drive/Ig";
                public const string RgExt = "HighVoltage/Drive/RgExt";
                public const string VgsStartOffset = "HighVoltage/Drive/VgsStartOffset";
                public const string VgsStopOffset = "HighVoltage/Drive/VgsStopOffset";
                public const string VgsDelay = "HighVoltage/Drive/VgsDelay";
                public const string OnPeriod = "HighVoltage/Drive/OnPeriod";
            }
            public static class Extraction
            {
                public static class JESD24_2
                {
                    public const string VgsPl = "HighVoltage/Extraction/JESD24_2/VgsPl";
                    public const string Qgs = "HighVoltage/Extraction/JESD24_2/Qgs";
                    public const string Qgd = "HighVoltage/Extraction/JESD24_2/Qgd";
                    public const string QgTh = "HighVoltage/Extraction/JESD24_2/QgTh";
                    public const string QgOn = "HighVoltage/Extraction/JESD24_2/QgOn";
                    public const string S1 = "HighVoltage/Extraction/JESD24_2/S1";
                    public const string S2 = "HighVoltage/Extraction/JESD24_2/S2";
                    public const string C1 = "HighVoltage/Extraction/JESD24_2/C1";
                    public const string C2 = "HighVoltage/Extraction/JESD24_2/C2";
                }
            }
            public static class Operation
            {
                public const string Switching = "HighVoltage/Operation/Switching";

                public static class JESD24_2
                {
                    public const string Extraction = "HighVoltage/Operation/JESD24_2/Extraction";
                    public const string Retrieval = "HighVoltage/Operation/JESD24_2/Retrieval";
                }
            }
            /// <summary>
            /// Time-domain array keys for List. There is no Load subgroup here.
            /// </summary>
            public static class TimeDomain
            {
                public const string Time = "HighVoltage/TimeDomain/Time";
                public const string Vgs = "HighVoltage/TimeDomain/Vgs";
                public const string Ig = "HighVoltage/TimeDomain/Ig";
                public const string Vds = "HighVoltage/TimeDomain/Vds";
                public const string Id = "HighVoltage/TimeDomain/Id";
            }
            #endregion
        }
        /// <summary>
        /// Switching condition keys. All four can be read and written, and they are separate from
        /// the read-only Derived VdsOff and IdOn.
        /// </summary>
        public static class Switching
        {
            #region スイッチング特性の測定および連動した抽出の条件

            public const string VdsOff = "Switching/VdsOff";
            public const string IdOn = "Switching/IdOn";
            public const string VgsOff = "Switching/VgsOff";
            public const string VgsOn = "Switching/VgsOn";

            #endregion
        }

        #endregion
    }
}
