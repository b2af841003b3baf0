/*
 * Converts between a monitor's brightness bar value and backlight luminance in cd/m^2, in both
 * directions. Each public entry point reads the range top, the maximum luminance for the current
 * gain and the capability from the monitor. It then branches on the capability's MeasureType.
 * Linear mode scales proportionally. GammaCurve mode uses the capability's per-power-source table,
 * whose values are fractions of the maximum luminance. Any missing input, zero divisor or
 * unsupported mode yields null instead of a number.
 */
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.MyColor;

/// <summary>
/// BrightnessAdjusterクラス。
/// モニターの輝度調整を行っている間でのセンサー補正処理を担う。
/// </summary>
internal static class BrightnessAdjuster
{
    /// <summary>
    /// 算出用の実際のバックライト（最大）輝度（単位cd/m^2）を求めて返す。
    /// </summary>
    /// <param name="brightness">現在の輝度バーの値</param>
    /// <param name="monitor">対象モニタのモデル情報</param>
    /// <returns>算出用の輝度値</returns>
    public static double? CalcMonitorCandela(uint brightness, IEvsatorMonitor monitor)
    {
        var capability = monitor.MonitorCapability;
        if (capability is null) {
            return null;
        }

        // Item2 is the top of the brightness range; a null PowerDeliveryType falls back to the
        // enum's default value when the gamma table is chosen.
        return CalcMonitorCandela(brightness, monitor.BrightnessRange.Item2, monitor.MaxCandelaForCurrentGain, capability, monitor.PowerDeliveryType.GetValueOrDefault());
    }

    /// <summary>
    /// 算出用の実際のバックライト（最大）輝度（単位cd/m^2）を求めて返す。
    /// </summary>
    /// <param name="brightness">現在の輝度バーの値</param>
    /// <param name="max_brightness">輝度の最大値</param>
    /// <param name="max_candela">この輝度バーの値に対応するバックライト最大輝度</param>
    /// <param name="capability">対象モニタのモデル情報</param>
    /// <param name="pd_type">PD AC/BATT (PowerData AC/BATT)</param>
    /// <returns>算出用の輝度値</returns>
    public static double? CalcMonitorCandela(uint brightness, uint max_brightness, double max_candela, MonitorCapability capability, USBPowerDeliveryType pd_type)
    {
        // Both zero checks return null before any division, so the linear formula below never
        // divides by zero.
        if (max_brightness == 0) {
            return null;
        }

        if (max_candela == 0) {
            return null;
        }

        switch (capability.MeasureType) {
            case MeasureType.Linear:

                // 線形: 上限輝度に対し、目標値の割合から目標 1m^2 設定値を算出する
                {
                    var target_candela = BrightnessToCandelaLinear(max_brightness, brightness, max_candela);
                    return target_candela;
                }

            case MeasureType.GammaCurve:

                // ガンマカーブ: デバイス指定のカーブに基づいて目標 1m^2 設定値を算出する
                {
                    // The table depends on how the monitor is powered; a null table falls through
                    // to the final null return.
                    var gamma_table = capability.GetBrightnessTable(pd_type);
                    if (gamma_table != null) {
                        var candela = BrightnessToCandelaGamma(brightness, max_candela, gamma_table);
                        return candela;
                    }
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// バックライト最大輝度の目標値（単位cd/m^2）を引数に受け取り、設定すべき輝度バーの値を算出して返す。
    /// </summary>
    /// <param name="candela">バックライト最大輝度の目標値[cd/m^2]</param>
    /// <param name="monitor">対象モニタのモデル情報</param>
    /// <returns>輝度バーの値</returns>
    public static uint? CalcMonitorBrightness(double candela, IEvsatorMonitor monitor)
    {
        var max_brightness = monitor.BrightnessRange.Item2;
        var max_candela = monitor.MaxCandelaForCurrentGain;

        // Unlike the reverse conversion, a zero max_brightness is not rejected here; in linear
        // mode it makes the result clamp to 0.
        if (max_candela == 0) {
            return null;
        }

        var capability = monitor.MonitorCapability;
        if (capability is null) {
            return null;
        }

        switch (capability.MeasureType) {
            case MeasureType.Linear:

                // 線形: 上限輝度に対し、目標値の割合から目標 輝度 設定値を算出する
                {
                    var brightness = CandelaToBrightnessLinear(max_candela, candela, max_brightness);
                    return brightness;
                }

            case MeasureType.GammaCurve:

                // ガンマカーブ: デバイス指定のカーブに基づいて目標 輝度 設定値を算出する
                {
                    // This uses the same power-source selection as CalcMonitorCandela, so both
                    // directions read one table.
                    var gamma_table = monitor.MonitorCapability.GetBrightnessTable(monitor.PowerDeliveryType.GetValueOrDefault());
                    if (gamma_table != null) {
                        var brightness = CandelaToBrightnessGamma(max_candela, candela, max_brightness, gamma_table);
                        return brightness;
                    }
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// 上限輝度、目標輝度、上限輝度のバックライト輝度値（単位cd/m^2）から、理想的な目標輝度のバックライト輝度を求めて返す。
    /// </summary>
    /// <param name="max_brightness">輝度の最大値</param>
    /// <param name="target_brightness">対象とする輝度値</param>
    /// <param name="max_candela">この輝度バーの値に対応するバックライト最大輝度</param>
    /// <returns>算出用の輝度値</returns>
    public static double? BrightnessToCandelaLinear(uint max_brightness, uint target_brightness, double max_candela)
    {
        if (max_candela == 0 || max_brightness == 0) {
            return null;
        }

        // Example: max_candela 300, target 50, max 100 gives 300 * 50 / 100 = 150 cd/m^2.
        return max_candela * target_brightness / max_brightness;
    }

    /// <summary>
    /// ディスプレイのガンマカーブから、理想的な目標輝度のバックライト輝度を求めて返す。
    /// </summary>
    /// <param name="target_brightness">対象とする輝度値</param>
    /// <param name="max_candela">この輝度バーの値に対応するバックライト最大輝度</param>
    /// <param name="gamma_table">ガンマカーブのテーブル</param>
    /// <returns>算出用の輝度値</returns>
    public static double? BrightnessToCandelaGamma(uint target_brightness, double max_candela, Dictionary<uint, double> gamma_table)
    {
        if (max_candela == 0) {
            return null;
        }

        // Only an exact key match counts; a bar value absent from the table gives null, not an
        // interpolated value.
        if (gamma_table.TryGetValue(target_brightness, out var val)) {
            // Table values are fractions of full luminance, so 0.5 with max_candela 300 gives 150.
            return max_candela * val;
        }
        return null;
    }
    /// <summary>
    /// 線形の輝度変換から輝度値を算出する。
    /// </summary>
    /// <param name="max_candela">この輝度バーの値に対応するバックライト最大輝度</param>
    /// <param name="target_candela">対象とする輝度値</param>
    /// <param name="max_brightness">輝度の最大値</param>
    /// <returns>輝度バーの値</returns>
    public static uint? CandelaToBrightnessLinear(double max_candela, double target_candela, uint max_brightness)
    {
        if (max_candela == 0) {
            return null;
        }

        // Example: target 150 with max_candela 300 and max 100 rounds to 50; a target of 400 gives
        // 133, which is clamped to 100.
        return Math.Min((uint)Math.Round(max_brightness * target_candela / max_candela), max_brightness);
    }

    /// <summary>
    /// ディスプレイのガンマカーブから、理想的な目標輝度のバックライト輝度を求めて返す。
    /// </summary>
    /// <param name="max_candela">この輝度バーの値に対応するバックライト最大輝度</param>
    /// <param name="target_candela">対象とする輝度値</param>
    /// <param name="max_brightness">輝度の最大値</param>
    /// <param name="gamma_table">ガンマカーブのテーブル</param>
    /// <returns>輝度バーの値</returns>
    public static uint? CandelaToBrightnessGamma(double max_candela, double target_candela, uint max_brightness, Dictionary<uint, double> gamma_table)
    {
        if (max_candela == 0) {
            return null;
        }

        // The target is turned into the same fraction of full luminance that the table values
        // express before the key is looked up.
        return GetKeyOfNearestValue(target_candela / max_candela, gamma_table);
    }

    /// <summary>
    /// 引数valueに最も近いKey値をfGammaXから検索する。
    /// 完全一致しない場合、thresholdから過多になるKey値を返す。
    /// </summary>
    /// <param name="value">cd/m^2</param>
    /// <param name="fGammaX">ガンマカーブテーブル</param>
    /// <returns>いずれかのkey</returns>
    private static uint GetKeyOfNearestValue(double value, Dictionary<uint, double> fGammaX)
    {
        // A fraction above 1 asks for more than full luminance, so the top key is returned.
        if (value > 1) {
            return fGammaX.Keys.Max();
        }

        double minimumdif = double.MaxValue;
        // This walks the pairs in enumeration order and tracks the smallest distance so far. The
        // closest match is found only when entries come in ascending key order with rising values.
        foreach (var pair in fGammaX) {
            double dif = Math.Abs(pair.Value - value);
            if (dif < minimumdif) {
                // Example: with entries 0:0.0, 1:0.1, 2:0.3, 3:0.6 and value 0.25, the distances
                // are 0.25, 0.15, 0.05 and then 0.35. Key 3 is the first that fails to improve, so
                // key 2 is returned. An equal distance also ends the search.
                minimumdif = dif;
            } else {
                // 見つかっちゃったら逆補正（１下の値の値が最も近い）
                return pair.Key - 1;
            }
        }

        // 見つからない場合
        return fGammaX.Keys.Max();
    }
}
