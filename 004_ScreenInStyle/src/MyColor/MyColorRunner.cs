/*
 * Applies a MyColor configuration to every connected monitor in parallel and reports one result
 * per monitor. The run first picks the monitor that auto EcoView settings are computed from. It
 * then derives a master luminance target, either from the master monitor's capability data or from
 * the configuration's stored target candela. Each monitor is checked for a stable signal, key lock
 * and DICOM support before color mode, brightness or auto EcoView settings, contrast, color
 * temperature and gamma are written and saved. A non-null master luminance selects fixed
 * brightness, and a null one selects the auto EcoView path.
 */
using NLog;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;
using ScreenInStyle.MonitorManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ScreenInStyle.MyColor
{
    /// <summary>
    /// Holds no state besides the logger, so the concurrent per-monitor work started in
    /// RunForAllMonitors shares nothing mutable from this class.
    /// </summary>
    static class MyColorRunner
    {
        static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Forwards unchanged to RunForAllMonitors, which finishes every monitor before returning.
        /// </summary>
        public static IEnumerable<(IMonitor, ApplyResult)> Run(
            MyColorConfiguration configuration,
            IEnumerable<IEvsatorMonitor> monitors,
            MonitorCapability master_monitor_capability,
            bool automatic_execution)
        {
            return RunForAllMonitors(configuration, monitors, master_monitor_capability, automatic_execution);
        }

        private static IEnumerable<(IMonitor, ApplyResult)> RunForAllMonitors(
            MyColorConfiguration configuration,
            IEnumerable<IEvsatorMonitor> monitors,
            MonitorCapability master_monitor_capability,
            bool automatic_execution)
        {
            logger_.Info("MyColor Start");

            // Chosen once, before the parallel loop, so every monitor is compared against the same
            // target monitor.
            var auto_ecoview_master_monitor = GetAutoEcoViewTargetMonitor(monitors, configuration.Product, configuration.Serial);

            // b stays null unless gain, gain maximum and panel luminance are all present;
            // ConvertAutoEcoViewSerttingsBrightness recomputes the same value as e_10bit.
            double? b = null;
            if (configuration.Gain != null &&
                configuration.GainMax.HasValue &&
                configuration.PanelLuminance.HasValue)
            {
                b = EvsatorMonitor.CalcMaxCandela(configuration.Gain, configuration.GainMax.Value, configuration.PanelLuminance.Value);
            }

            // master_candela decides the mode for every monitor. With a capability entry it needs
            // Brightness, b and MaxBrightness (through CalcMasterCandela); without one it comes
            // straight from TargetCandela.Brightness. Null means no fixed brightness, and
            // ApplyForMonitor then takes the auto EcoView branch.
            double? master_candela = null;
            if (master_monitor_capability != null)
            {
                if (configuration.Brightness.HasValue && b.HasValue)
                {
                    master_candela = CalcMasterCandela(master_monitor_capability, configuration, b.Value, configuration.Brightness.Value);
                }
            }
            else
            {
                master_candela = configuration.TargetCandela?.Brightness;
            }

            // AsParallel runs ApplyForMonitor concurrently, so the per-monitor waits overlap.
            // ToList forces all work to finish inside this call, and the result order may differ
            // from the input order because nothing requests ordering.
            return monitors
                .AsParallel()
                .Select(m =>
                {
                    logger_.Info("MyColor Apply Monitor: " + m.IdentifiableName);
                    var result = ApplyForMonitor(m, configuration, master_candela, auto_ecoview_master_monitor, master_monitor_capability, automatic_execution);
                    logger_.Info($"MyColor Monitor: {m.IdentifiableName} Result: {result}");
                    // Only serial and product are returned, wrapped in a MonitorIdentifier, not
                    // the live monitor object.
                    return ((IMonitor)new MonitorIdentifier(m.Serial, m.Product), result);
                })
                .ToList();
        }

        /// <summary>
        /// Returns the first failing check in this order: unstable signal, key lock, unsupported
        /// DICOM, then invalid factory panel luminance. Any exception while writing becomes
        /// Unknown, and Success is returned only after Save completes.
        /// </summary>
        private static ApplyResult ApplyForMonitor(
            IEvsatorMonitor monitor,
            MyColorConfiguration configuration,
            double? target_candela,
            IEvsatorMonitor auto_ecoview_target_monitor,
            MonitorCapability master_monitor_capability,
            bool automatic_execution)
        {
            // Automatic runs poll until they get three consecutive good readings (see
            // WaitSignalIsStable); manual runs read the state once.
            if (automatic_execution)
            {
                // 自動実行の場合は、電源が入り、信号が不明でない場合に処理を実行
                if (!WaitSignalIsStable(monitor))
                {
                    return ApplyResult.NotStable;
                }
            }
            else
            {
                // 手動実行の場合は電源が入っているかだけ
                if (!monitor.IsPowerOnAndSignalNotUnknown)
                {
                    return ApplyResult.NotStable;
                }
            }

            bool auto_ecoview_sync = false; // AutoEcoView設定を同期しない（しないと、同期中にIE取得時Brightnessが設定値にならないことからループする）
            // Key lock is checked only after the stability check, so a locked monitor that never
            // stabilizes reports NotStable instead.
            if (monitor.IsKeyLocked)
            {
                return ApplyResult.KeyLocked;
            }

            // DICOM is refused per monitor, so the other monitors in the same run still proceed.
            if (configuration.ColorMode == ZenlaLio.Emc.FineContrast.DICOM &&
                !monitor.IsColorModeSupported(ZenlaLio.Emc.FineContrast.DICOM))
            {
                return ApplyResult.NotSupportedDICOM;
            }

            try
            {
                var panel_lum = monitor.FactoryPanelLuminance;
                // Checked before any write, so a monitor with an invalid value is left untouched.
                if (!panel_lum.IsValid())
                {
                    return ApplyResult.InvalidFactoryPanelLuminance;
                }


                // ColorModeはここで設定しなければ、Configurationの値に関わらずSRGB設定のままになる（AdobeRGBになる場合がある）
                if (configuration.ColorMode != null)
                {
                    // 明るさなどの各設定項目は指定された色モードでないと設定できない（EcoViewの設定ができない）
                    monitor.FineContrast = configuration.ColorMode.Value;
                    // A blocking half-second pause between the mode switch and the later writes;
                    // it holds this monitor's parallel worker thread.
                    Task.Delay(500).Wait();
                }

                if (target_candela.HasValue)
                {
                    // 内部EcoViewを設定する場合、AutoEcoViewを無効に（有効だと変更されてしまうため)
                    monitor.AutoEcoView = Condition.Off;
                    // Auto EcoView is switched off and given 200 ms before Brightness is written.
                    Task.Delay(200).Wait();

                    uint? brightness = null;
                    // The monitor matching the configured product and serial gets the configured
                    // Brightness directly. Other monitors convert the shared candela to their own
                    // brightness scale, and if that conversion yields null their brightness stays
                    // as it was.
                    if (monitor.Product == configuration.Product && monitor.Serial == configuration.Serial)
                    {
                        brightness = configuration.Brightness;
                    }
                    else
                    {
                        var target_candela_converted_to_slave = CalcSlaveBrightness(target_candela.Value, monitor);
                        if (target_candela_converted_to_slave.HasValue)
                        {
                            brightness = target_candela_converted_to_slave.Value;
                        }
                    }

                    if (brightness.HasValue)
                    {
                        monitor.Brightness = brightness.Value;
                    }
                }
                else
                {
                    // auto_ecoview_sync is false here, so the result is enabled=true unless the
                    // configuration turns auto EcoView Off. Sync is true only when the monitor's
                    // auto EcoView type equals the configured type.
                    var (auto_ecoview_enabled, sync_ecoview_settings) = ShouldSetAutoEcoView(monitor, auto_ecoview_target_monitor, configuration, auto_ecoview_sync);
                    if (sync_ecoview_settings)
                    {
                        // 外部EcoViewの場合の明るさ指定
                        var ecoview = ConvertAutoEcoViewSerttingsBrightness(configuration, monitor, master_monitor_capability);
                        // A null result from a missing input or a failed conversion skips writing
                        // the detail settings, but the enable/disable step below still runs.
                        if (ecoview != null)
                        {
                            monitor.AutoEcoViewSettings = ecoview;
                        }
                    }

                    // The on/off state is written only for a known detail type; a missing or
                    // Unknown type leaves the monitor's auto EcoView state unchanged.
                    if (configuration.AutoEcoViewSetting?.DetailSettings?.Type != null &&
                        configuration.AutoEcoViewSetting?.DetailSettings?.Type != AutoEcoViewType.Unknown)
                    {
                        monitor.AutoEcoView = auto_ecoview_enabled.AsCondition();
                    }
                }

                // Contrast is truncated to two decimals, multiplied by the upper bound of
                // ContrastRangeForStep and rounded up. For example, 0.505 with an upper bound of
                // 255 gives floor(50.5)=50, then 0.50 × 255 = 127.5, so the step is 128.
                if (configuration.Contrast.HasValue)
                {
                    // configuration.ContrastはUIで%値で設定されているので、モニターのStepを求める
                    var contrast_step = (uint)Math.Ceiling((decimal)((double)Math.Floor((decimal)(configuration.Contrast.Value * 100)) / 100 * monitor.ContrastRangeForStep.Item2));
                    monitor.Contrast = contrast_step;
                }

                // A null ColorTemperature compares as false under the lifted comparison, so both
                // null and zero skip the write.
                if (configuration.ColorTemperature > 0)
                {
                    monitor.ColorTemperature = configuration.ColorTemperature.Value;
                }

                if (configuration.Gamma.HasValue)
                {
                    var configuration_gamma = configuration.Gamma.Value;
                    // Casting to double? makes FirstOrDefault return null rather than 0.0 when
                    // AlmostEquals, given 0.01, matches none of the available gammas; the first
                    // match in list order wins.
                    var gamma = monitor.AvailableGammas.Cast<double?>().FirstOrDefault(x => x.Value.AlmostEquals(configuration_gamma, 0.01));
                    if (gamma.HasValue)
                    {
                        monitor.Gamma = gamma.Value;
                    }
                    else
                    {
                        // An unmatched gamma is only logged; the other settings are still saved
                        // and the result stays Success.
                        logger_.Warn("{0} ({1}): Cannot set the gamma to {2}", monitor.Product, monitor.Serial, configuration_gamma);
                    }
                }

                // Reached only if every earlier write succeeded; an exception anywhere above
                // returns Unknown instead.
                monitor.Save(ZenlaLio.Emc.SaveParameter.None);
            }
            catch (ZenlaLio.EmcException e)
            {
                logger_.Error(e, $"Command failed: {e.Detail}, {e.Command}, Monitor: {monitor.IdentifiableName}");
                return ApplyResult.Unknown;
            }
            catch (System.Exception e)
            {
                logger_.Error(e, $"Unknown error: Monitor: {monitor.IdentifiableName}");
                return ApplyResult.Unknown;
            }

            return ApplyResult.Success;
        }

        // マスターモニターの照度を求める
        private static double? CalcMasterCandela(
            MonitorCapability capability,
            MyColorConfiguration configuration,
            double master_max_candela,
            uint target_brightness)
        {
            // A missing MaxBrightness returns null, which leaves master_candela null or makes the
            // auto EcoView conversion give up.
            if (!configuration.MaxBrightness.HasValue)
            {
                return null;
            }

            // The brightness, its configured maximum, the master's maximum candela, the capability
            // data and the power delivery type are all passed to BrightnessAdjuster.
            return BrightnessAdjuster.CalcMonitorCandela(
                target_brightness,
                configuration.MaxBrightness.Value,
                master_max_candela,
                capability,
                configuration.PowerDeliveryType);
        }

        // 目標照度から、内部ECOVIEW（Brightness）値を求める
        private static uint? CalcSlaveBrightness(double master_candela, IEvsatorMonitor monitor)
        {
            // マスターの照度をスレーブの内部ECOVIEWのBrightness値に変換する
            return BrightnessAdjuster.CalcMonitorBrightness(master_candela, monitor);
        }

        /// <summary>
        /// Returns whether auto EcoView should be on and whether the converted detail settings
        /// should be written. For example, with auto EcoView enabled, the sync flag false and a
        /// config type of T_3Points, a T_3Points monitor gives (true, true) and a Version2 monitor
        /// gives (true, false).
        /// </summary>
        private static (bool AutoEcoViewEnabled, bool SyncEcoViewSettings) ShouldSetAutoEcoView(IEvsatorMonitor monitor, IEvsatorMonitor auto_ecoview_master_monitor, MyColorConfiguration configuration, bool auto_ecoview_sync)
        {
            // スレーブモニター上の内部EcoViewの値を取得し、設定と異なっているかを確認
            var is_same_ecoview_type = configuration.AutoEcoViewSetting?.DetailSettings is not null &&
                                        monitor.AutoEcoViewType == configuration.AutoEcoViewSetting.DetailSettings.Type;

            // 外部ECOVIEW設定が無効の場合は、無条件でOFFにする
            if (configuration.AutoEcoViewSetting?.AutoEcoViewEnabled == Condition.Off)
            {
                // Off takes priority over every other input, including a matching type.
                return (false, false);
            }

            if (!auto_ecoview_sync)
            {
                // 外部ECOVIEW設定同期が無効の場合
                return (true, is_same_ecoview_type);
            }

            // Reached only when auto_ecoview_sync is true. Only the chosen target monitor then
            // keeps auto EcoView on, and it syncs settings only if its product equals the
            // configured product.
            if (monitor.IsSameMonitor(auto_ecoview_master_monitor))
            {
                // スレーブモニターが外部ECOVIEW算出元モニターと同じ場合
                var same_product = monitor.Product == configuration?.Product;
                var sync = same_product && is_same_ecoview_type;
                return (true, sync);
            }
            else
            {
                // スレーブモニターが外部ECOVIEW算出元モニターと異なる場合
                return (false, false);
            }
        }

        // 3回連続で起動した場合は信号が安定したと判断
        // 起動しからタイミングによって「電源が入っており、かつ信号が不明でない」を複数回連続で実施させる
        // 10回連続で「起動していない」または「信号不明」になった場合は繰り返しを抜ける
        // 繰り返しを抜けた場合は「成功」を返さない
        private static bool WaitSignalIsStable(IEvsatorMonitor monitor)
        {
            // The two counters reset each other, so only consecutive readings count. Good, bad,
            // good, good, good returns true after four one-second sleeps; ten bad readings in a
            // row return false after nine sleeps.
            int power_signal_on_count = 0;
            int other_state_count = 0;
            while (true)
            {
                if (monitor.IsPowerOnAndSignalNotUnknown) // 電源が入っており、かつ信号が不明でない
                {
                    power_signal_on_count++;
                    other_state_count = 0;
                }
                else // 電源が入っていないか、信号が不明
                {
                    power_signal_on_count = 0;
                    other_state_count++;
                }

                if (power_signal_on_count >= 3)
                {
                    break;
                }

                if (other_state_count >= 10)
                {
                    return false;
                }

                // Blocks the calling thread, which here is the parallel worker for one monitor.
                Thread.Sleep(1 * 1000);
            }

            return true;
        }

        /// <summary>
        /// Converts the configured auto EcoView brightness points, which are given for the master
        /// monitor, into this slave monitor's brightness values. Any missing input or failed
        /// conversion returns null, and the caller then writes nothing.
        /// </summary>
        private static AutoEcoViewDetailSettings? ConvertAutoEcoViewSerttingsBrightness(MyColorConfiguration configuration, IEvsatorMonitor slaveMonitor, MonitorCapability? master_monitor_capability)
        {
            if (configuration.AutoEcoViewSetting == null)
            {
                return null;
            }

            if (configuration.Gain == null ||
                !configuration.GainMax.HasValue ||
                !configuration.PanelLuminance.HasValue)
            {
                return null;
            }

            // Computed the same way as b in RunForAllMonitors; null here stops the conversion.
            var e_10bit = EvsatorMonitor.CalcMaxCandela(configuration.Gain, configuration.GainMax.Value, configuration.PanelLuminance.Value);
            if (!e_10bit.HasValue)
            {
                return null;
            }

            // The 3-point type requires capability data. Each point goes from brightness to master
            // candela to slave brightness, and max, min and inflection must all convert or nothing
            // is returned.
            if (configuration.AutoEcoViewSetting.DetailSettings?.Type == AutoEcoViewType.T_3Points)
            {
                if (master_monitor_capability == null)
                {
                    return null;
                }

                if (configuration.AutoEcoViewSetting.DetailSettings is not AutoEcoViewDetail3Point detail)
                {
                    return null;
                }

                var master_max_brightness_candela = CalcMasterCandela(master_monitor_capability, configuration, e_10bit.Value, detail.MaxPointBrightness);
                if (!master_max_brightness_candela.HasValue)
                {
                    return null;
                }

                var slave_max_brightness = CalcSlaveBrightness(master_max_brightness_candela.Value, slaveMonitor);
                if (!slave_max_brightness.HasValue)
                {
                    return null;
                }

                var master_min_brightness_candela = CalcMasterCandela(master_monitor_capability, configuration, e_10bit.Value, detail.MinPointBrightness);
                if (!master_min_brightness_candela.HasValue)
                {
                    return null;
                }

                var slave_min_brightness = CalcSlaveBrightness(master_min_brightness_candela.Value, slaveMonitor);
                if (!slave_min_brightness.HasValue)
                {
                    return null;
                }

                var master_inflection_brightness_candela = CalcMasterCandela(master_monitor_capability, configuration, e_10bit.Value, detail.InflectionPointBrightness);
                if (!master_inflection_brightness_candela.HasValue)
                {
                    return null;
                }

                var slave_inflection_brightness = CalcSlaveBrightness(master_inflection_brightness_candela.Value, slaveMonitor);
                if (!slave_inflection_brightness.HasValue)
                {
                    return null;
                }

                // with produces a copy, so the configuration's own detail object keeps the master
                // values and the next monitor converts from the same inputs.
                return detail with
                {
                    MaxPointBrightness = slave_max_brightness.Value,
                    MinPointBrightness = slave_min_brightness.Value,
                    InflectionPointBrightness = slave_inflection_brightness.Value,
                };
            }
            else if (configuration.AutoEcoViewSetting.DetailSettings?.Type == AutoEcoViewType.Version2)
            {
                if (configuration.AutoEcoViewSetting.DetailSettings is not AutoEcoViewDetailVer2 detail)
                {
                    return null;
                }

                // Version2 also works without capability data, taking its candela targets directly
                // from TargetCandela.AEVv2Bright and AEVv2Dark; with capability data it computes
                // them as the 3-point case does.
                var master_bright_brightness_candela = master_monitor_capability == null ?
                    configuration.TargetCandela?.AEVv2Bright :
                    CalcMasterCandela(master_monitor_capability, configuration, e_10bit.Value, detail.BrightPointBrightness);
                if (!master_bright_brightness_candela.HasValue)
                {
                    return null;
                }

                var slave_bright_brightness = CalcSlaveBrightness(master_bright_brightness_candela.Value, slaveMonitor);
                if (!slave_bright_brightness.HasValue)
                {
                    return null;
                }

                var master_dark_brightness_candela = master_monitor_capability == null ?
                    configuration.TargetCandela?.AEVv2Dark :
                    CalcMasterCandela(master_monitor_capability, configuration, e_10bit.Value, detail.DarkPointBrightness);
                if (!master_dark_brightness_candela.HasValue)
                {
                    return null;
                }

                var slave_dark_brightness = CalcSlaveBrightness(master_dark_brightness_candela.Value, slaveMonitor);
                if (!slave_dark_brightness.HasValue)
                {
                    return null;
                }

                return detail with
                {
                    BrightPointBrightness = slave_bright_brightness.Value,
                    DarkPointBrightness = slave_dark_brightness.Value,
                };
            }

            // Any other detail type, including Unknown or a missing detail, yields null.
            return null;
        }

        /// <summary>
        /// Example: with monitors A/1, A/2 and B/1 and a configured A/9, there is no exact match
        /// and there are two A monitors. The A monitor with a primary screen wins; if neither has
        /// one, A/1 wins by serial. Returns null only when monitors is empty.
        /// </summary>
        private static IEvsatorMonitor GetAutoEcoViewTargetMonitor(IEnumerable<IEvsatorMonitor> monitors, string original_product, string original_serial)
        {
            // 「キャパビリティ設定されたモニター」「同じ機種のモニター」「プライマリーモニター」「機種・シリアル番号の昇順のモニター」が対象
            var same_serial_monitor = monitors.FirstOrDefault(x => x.Product == original_product && x.Serial == original_serial);
            if (same_serial_monitor != null)
            {
                return same_serial_monitor;
            }

            var same_product_monitors = monitors.Where(x => x.Product == original_product);
            if (same_product_monitors.Count() == 1)
            {
                return same_product_monitors.First();
            }
            else if (same_product_monitors.Count() >= 2)
            {
                var primary_monitor = same_product_monitors.FirstOrDefault(x => x.AssociatedScreens.Any(a => a.IsPrimary));
                if (primary_monitor == null)
                {
                    primary_monitor = same_product_monitors.OrderBy(x => x.Serial).First();
                }

                return primary_monitor;
            }
            else
            {
                // Across all monitors, a primary monitor is used only if exactly one exists; with
                // none or several, the choice falls back to product order, then serial order.
                var primary_monitor = monitors.Where(x => x.AssociatedScreens.Any(a => a.IsPrimary));
                if (primary_monitor.Count() == 1)
                {
                    return primary_monitor.First();
                }

                return monitors.OrderBy(x => x.Product).ThenBy(x => x.Serial).FirstOrDefault();
            }
        }
    }
}
