/*
 * Captures one monitor's color state and reproduces it on every monitor that supportedMonitorList
 * returns. createSetting reads the reference monitor's color mode, brightness, contrast, color
 * temperature, gamma, auto eco view details, gains and measured candela into a
 * MyColorSettingConfig. applyMyColorSettings later pushes that config to the monitors in parallel.
 * It skips monitors that are off, key-locked, unable to show DICOM or lacking the color mode.
 * Brightness is matched by light output rather than by raw value: the reference level becomes a
 * candela value through a linear or gamma-curve capability, and each other monitor gets the level
 * that yields the same candela. onDeviceChange queues a report that doWork consumes under the
 * monitor controller's lock, applying the config automatically when it is enabled and set to auto
 * apply.
 */
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using ScreenInStyle.Models;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Monitor = ScreenInStyle.Models.Monitor;

namespace ScreenInStyle.Controllers
{
    public class MyColorSettingController
    {
        /// <summary>
        /// Keys of _reports; the only member marks a pending request to re-apply the saved color
        /// settings.
        /// </summary>
        public enum ReportType
        {
            MyColorSetting,
        }

        /// <summary>
        /// Holds, per report type, either a pending Report or null; init resets the entry to null,
        /// onDeviceChange stores a fresh Report, and doWork clears it after handling.
        /// </summary>
        private Dictionary<ReportType, Report> _reports;

        /// <summary>
        /// Maps a luminance ratio to the brightness key whose table value is closest to it, by
        /// walking the table until the difference stops shrinking. Ratios above 1 go straight to
        /// the largest key. Keys are walked in the dictionary's enumeration order, and an empty
        /// table makes Keys.Max() throw.
        /// </summary>
        private static uint getNearIndex(double value, Dictionary<uint, double> fGammaX)
        {
            App.appController.logController.logger.Debug("value: " + value);
            // 1より大きいときは、大きい方の整数を返す
            if (value > 1)
            {
                return fGammaX.Keys.Max();
            }
            else
            {
                // テーブル値との差が縮まらなくなったら直前のindexを返す
                // 最後の要素になったら、最大のindexで終了する
                double minValue = double.MaxValue;
                // Example with table {0:0.0, 1:0.1, 2:0.25, 3:0.5} and value 0.3: the differences
                // are 0.3, 0.2, 0.05, then 0.2 at key 3, which is not smaller than 0.05, so 3 - 1
                // = 2 is returned.
                foreach (var x in fGammaX)
                {
                    var diff = Math.Abs(x.Value - value);
                    // The first entry can never stop the walk, because minValue starts at
                    // double.MaxValue. A tie counts as not shrinking, so with equal differences
                    // the earlier key wins.
                    if (diff >= minValue)
                    {
                        App.appController.logController.logger.Debug("NearIndex: " + (x.Key - 1));
                        // The current key minus one is returned, which is the previous entry's key
                        // only when keys run consecutively in enumeration order.
                        return x.Key - 1;
                    }
                    minValue = diff;
                }
                App.appController.logController.logger.Debug("fGammaX.Keys.Max(): " + fGammaX.Keys.Max());
                // Reached when the differences shrink all the way to the last entry, so the
                // largest key is the closest one.
                return fGammaX.Keys.Max();
            }
        }

        public MyColorSettingController()
        {
            init();
        }

        /// <summary>
        /// Called by the constructor; it puts an explicit null under the single report type, so the
        /// indexer in doWork finds the key rather than throwing KeyNotFoundException.
        /// </summary>
        public void init()
        {
            _reports = new Dictionary<ReportType, Report>();
            _reports[ReportType.MyColorSetting] = null;
        }

        public void start()
        {
        }

        public void onOK()
        {
        }

        /// <summary>
        /// Only records that a re-apply is pending; the actual work happens on a later doWork call,
        /// and a second change before then just replaces the report.
        /// </summary>
        public void onDeviceChange()
        {
            var report = new Report();
            _reports[ReportType.MyColorSetting] = report;
        }

        /// <summary>
        /// Polled entry point that applies the saved settings once per pending report. While the
        /// settings window is open it returns early and leaves the report in place, so the apply
        /// happens after the window closes.
        /// </summary>
        public void doWork()
        {
            if (App.appController.windowController.isSetting())
            {
                return;
            }

            // Holding the monitor controller's lock keeps other users of that lock out of the
            // monitor operations that applyMyColorSettings performs.
            lock (App.appController.monitorController.lockObject)
            {
                var pendingReport = _reports[ReportType.MyColorSetting];
                if (pendingReport != null)
                {
                    // A pending report is consumed even when the config is disabled or not
                    // auto-applied, so it never triggers a later apply once those flags change.
                    if (App.appController.settingController.myColorSettingConfig.isEnabled && App.appController.settingController.myColorSettingConfig.isAutoApply)
                    {
                        applyMyColorSettings(true);
                    }
                    // onDeviceChange does not take this lock, so a new report can arrive during
                    // the apply; comparing references clears only the report that was handled and
                    // keeps the newer one for the next doWork.
                    if (_reports[ReportType.MyColorSetting] == pendingReport)
                    {
                        _reports[ReportType.MyColorSetting] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the saved config to each supported monitor, then shows one notification listing
        /// key-locked monitors and one listing monitors without DICOM. isExecutedFromAutoApply
        /// makes each monitor first wait for a stable power and signal state instead of checking
        /// once.
        /// </summary>
        public void applyMyColorSettings(bool isExecutedFromAutoApply = false)
        {
            // The menu item is turned off for the duration of the apply and turned back on at the
            // very end.
            App.notifyIcon?.toogleMyColorSettingMenuItem(false);
            var myColorSettingConfig = App.appController.settingController.myColorSettingConfig;
            string serial = myColorSettingConfig.serial;
            string product = myColorSettingConfig.product;
            App.appController.logController.logger.Debug("Button: " + serial + " " + product);

            // コントール値生成
            uint? colorModeId = myColorSettingConfig.colorMode;
            uint? brightness = myColorSettingConfig.brightness;
            double? contrastPercentage = myColorSettingConfig.contrast;
            if (contrastPercentage != null)
            {
                // Truncates to two decimals, matching createSetting: a stored 0.5067 becomes
                // floor(50.67) / 100 = 0.5.
                contrastPercentage = Math.Floor((double)(contrastPercentage * 100)) / 100.0d;
            }
            uint? colorTemperature = myColorSettingConfig.colorTemperature;
            double? gamma = myColorSettingConfig.gamma;
            AutoEcoViewSettings autoEcoViewSettings = myColorSettingConfig.autoEcoViewSettings;
            App.appController.logController.logger.Debug("master colorModeId: " + colorModeId);
            App.appController.logController.logger.Debug("master brightness: " + brightness);
            App.appController.logController.logger.Debug("master contrastPercentage: " + contrastPercentage);
            App.appController.logController.logger.Debug("master colorTemperature: " + colorTemperature);
            App.appController.logController.logger.Debug("master gamma: " + gamma);

            // With sync enabled, auto eco view is switched on only for the first monitor in the
            // priority order, as decided inside the loop below.
            bool isAutoEcoViewSyncEnabled = App.appController.settingController.multiMonitorSyncConfig.autoEcoViewSync;

            List<Monitor> autoEcoViewPrioritySortedMonitors = getAutoEcoViewPrioritySortedMonitors();
            // Element 0 is the configured monitor when it is connected, otherwise a monitor of the
            // same product, the primary monitor, or the first by product plus serial.
            Monitor autoEcoViewMasterMonitor = autoEcoViewPrioritySortedMonitors.Count > 0 ? getAutoEcoViewPrioritySortedMonitors()[0] : null;

            // Brightness Settings発動されるかどうか
            double masterMaxCandela = 0;
            double masterCandela = 0;
            bool isBrightnessSettingExist = false;
            // Brightness matching needs, in turn, a saved brightness, a master max candela from
            // the saved measurements and gains, a saved max brightness and a capability for the
            // saved product. If any step fails, the loop falls back to the auto eco view branch
            // instead of setting brightness.
            if (brightness != null)
            {
                if (updateMaxCandela(ref masterMaxCandela) == true)
                {
                    App.appController.logController.logger.Debug("master max candela: " + masterMaxCandela);
                    if (myColorSettingConfig.maxBrightness != null)
                    {
                        // usbPowerDelivery.Value reads the nullable directly, so this call expects
                        // createSetting to have stored it whenever maxBrightness is present.
                        if (calcMasterCandela(product, myColorSettingConfig.usbPowerDelivery.Value, brightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela))
                        {
                            isBrightnessSettingExist = true;
                        }
                    }
                }
            }
            App.appController.logController.logger.Debug("master candela: " + masterCandela);

            // These lists are filled from parallel iterations, which is why every Add below locks
            // the list.
            List<String> keyLockedMonitorsStr = new List<string>();
            List<String> noDICOMMonitorsStr = new List<string>();

            // setting color
            Parallel.ForEach(App.appController.monitorController.supportedMonitorList(), monitor =>
            {
                // Each monitor runs a chain of checks; once isSkip is set, every later check and
                // the whole apply block are passed over for that monitor.
                bool isSkip = false;

                // systemからイベントがあったとき、skip判定の前に DDC/ci信号が安定化するまで待機する
                if (isExecutedFromAutoApply == true)
                {
                    // Polls once per second. Three consecutive positive checks let the apply
                    // proceed after about two seconds, and ten consecutive negative checks give up
                    // after about nine seconds. Each outcome resets the other counter, so only
                    // unbroken runs count.
                    int successCount = 0;
                    int failureCount = 0;
                    while (true)
                    {
                        if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product) == true)
                        {
                            successCount++;
                            failureCount = 0;
                        }
                        else
                        {
                            successCount = 0;
                            failureCount++;
                        }

                        if (successCount >= 3)
                        {
                            break;
                        }
                        if (failureCount >= 10)
                        {
                            App.appController.logController.logger.Error("0", new Exception("Failed to check signal stability before apply my color settings"));
                            isSkip = true;
                            break;
                        }

                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // A manual apply does not wait; a monitor that is off or has an unknown signal
                    // is skipped after a single check.
                    if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product) == false)
                    {
                        isSkip = true;
                    }
                }

                if (isSkip == false)
                {
                    // Key-locked monitors are not changed, and their names are collected for the
                    // notification shown after the loop.
                    if (App.appController.monitorController.isKeyLocked(monitor.serial, monitor.product) == true)
                    {
                        lock (keyLockedMonitorsStr)
                        {
                            keyLockedMonitorsStr.Add(monitor.formattedName);
                        }
                        isSkip = true;
                    }
                }

                if (isSkip == false)
                {
                    // Only applies when the saved color mode is DICOM; a monitor that cannot show
                    // it is skipped and named in the DICOM notification.
                    if (colorModeId == (uint)MonitorCapability.ColorModeType.DICOM && App.appController.monitorController.isMonitorSupportedDICOM(monitor) == false)
                    {
                        lock (noDICOMMonitorsStr)
                        {
                            noDICOMMonitorsStr.Add(monitor.formattedName);
                        }
                        isSkip = true;
                    }
                }

                if (isSkip == false)
                {
                    // A null saved color mode skips this check. Any other mode the monitor does
                    // not support is only logged, with no notification.
                    if (colorModeId != null && App.appController.monitorController.isSupportedColorMode(monitor.serial, monitor.product, colorModeId.Value) == false)
                    {
                        isSkip = true;
                        App.appController.logController.logger.Info(string.Format("{0} does not support color mode: {1}", monitor.formattedName, colorModeId));
                    }
                }

                if (isSkip == false)
                {
                    App.appController.logController.logger.Debug("Apply  my color setting to: " + monitor.serial + " " + monitor.product);

                    // Every setting depends on factory measured candela being available; monitors
                    // without it get nothing at all, not even the color mode.
                    if (monitor.color.isSucceededGetMeasuredCandela == true)
                    {
                        // Setting colorMode
                        if (colorModeId != null)
                        {
                            App.appController.monitorController.setColorMode(monitor.serial, monitor.product, colorModeId.Value);
                            Thread.Sleep(500);
                        }

                        // Setting brightness
                        if (isBrightnessSettingExist == true)
                        {
                            // Auto eco view is turned off before a fixed brightness is written, so
                            // the monitor does not keep adjusting brightness on its own
                            // afterwards.
                            App.appController.monitorController.setAutoEcoView(monitor.serial, monitor.product, false);
                            Thread.Sleep(200);

                            // The monitor the config was captured from gets its raw brightness
                            // value back; every other monitor has its max candela recomputed from
                            // its current gains and gets a level matched by candela.
                            if (monitor.product == myColorSettingConfig.product && monitor.serial == myColorSettingConfig.serial)
                            {
                                App.appController.monitorController.setBrightness(monitor.serial, monitor.product, brightness.Value);
                                // Masterモニタは自動ECOを使わない
                            }
                            else
                            {
                                if (updateMaxCandela(monitor) == true)
                                {
                                    setSlaveBrightness(masterCandela, monitor);
                                }
                            }
                        }
                        else
                        {
                            // Autoeco viewをtypeによって制限するかどうか
                            bool isAutoEco = false;
                            bool isAutoEcoView = false;
                            // Decides two flags. isAutoEco is what setAutoEcoView receives, and
                            // isAutoEcoView says whether the detailed brightness points are
                            // converted and sent. Without sync, every monitor gets both when the
                            // saved setting is enabled; with sync, only the priority master can
                            // get them, and any disabled or missing setting clears both.
                            if (autoEcoViewSettings != null)
                            {
                                if (autoEcoViewSettings.isAutoEcoViewEnabled == true)
                                {
                                    if (isAutoEcoViewSyncEnabled == true)
                                    {
                                        // The detail points are sent to the master only when it is
                                        // the saved product or uses the same auto eco view type as
                                        // the saved config; otherwise auto eco view is switched on
                                        // with the monitor's own points.
                                        if (autoEcoViewMasterMonitor != null && autoEcoViewMasterMonitor.serial == monitor.serial && autoEcoViewMasterMonitor.product == monitor.product)
                                        {
                                            isAutoEco = true;
                                            // 比較の順番に注意
                                            isAutoEcoView = (monitor.product == myColorSettingConfig.product || monitor.autoEcoViewSettings.autoEcoViewType == myColorSettingConfig.autoEcoViewSettings.autoEcoViewType);
                                        }
                                        else
                                        {
                                            isAutoEco = false;
                                            isAutoEcoView = false;
                                        }
                                    }
                                    else
                                    {
                                        isAutoEco = true;
                                        isAutoEcoView = true;
                                    }
                                }
                                else
                                {
                                    isAutoEco = false;
                                    isAutoEcoView = false;
                                }
                            }
                            else
                            {
                                isAutoEco = false;
                                isAutoEcoView = false;
                            }

                            if (isAutoEcoView)
                            {
                                // This call edits the brightness points of the shared config
                                // object in place, so the saved points are restored afterwards
                                // under a lock, and other monitors always see the saved points.
                                lock (myColorSettingConfig)
                                {
                                    // The point values are copied into locals before conversion,
                                    // so the finally block can write them back even when
                                    // conversion stops halfway with null.
                                    var savedPoints = myColorSettingConfig.autoEcoViewSettings;
                                    var savedMaxPoint = savedPoints.maxPointBrightness;
                                    var savedMinPoint = savedPoints.minPointBrightness;
                                    var savedInflectionPoint = savedPoints.inflectionPointBrightness;
                                    var savedBrightPoint = savedPoints.brightPointBrightness;
                                    var savedDarkPoint = savedPoints.darkPointBrightness;
                                    try
                                    {
                                        // Returns the same config object with its brightness
                                        // points rewritten into this monitor's brightness scale,
                                        // or null when any candela step fails.
                                        var myColorSettingConfigForAutoEcoView = convertAutoEcoViewSerttingsBrightness(myColorSettingConfig, monitor);
                                        if (myColorSettingConfigForAutoEcoView == null)
                                        {
                                            App.appController.logController.logger.Error("failure to get autoEcoViewSettings.");
                                        }
                                        else
                                        {
                                            var autoEcoViewSettingsForAutoEcoView = myColorSettingConfigForAutoEcoView.autoEcoViewSettings;
                                            App.appController.monitorController.setAutoEcoViewDetailSettings(monitor.serial, monitor.product, autoEcoViewSettingsForAutoEcoView);
                                        }
                                    }
                                    finally
                                    {
                                        savedPoints.maxPointBrightness = savedMaxPoint;
                                        savedPoints.minPointBrightness = savedMinPoint;
                                        savedPoints.inflectionPointBrightness = savedInflectionPoint;
                                        savedPoints.brightPointBrightness = savedBrightPoint;
                                        savedPoints.darkPointBrightness = savedDarkPoint;
                                    }
                                }
                            }
                            // setAutoEcoView is called only when the saved type is not OFF; with
                            // OFF the monitor's auto eco view state is left as it is.
                            if (autoEcoViewSettings != null)
                            {
                                if (autoEcoViewSettings.autoEcoViewType != AutoEcoViewSettings.AutoEcoViewType.OFF)
                                {
                                    App.appController.monitorController.setAutoEcoView(monitor.serial, monitor.product, isAutoEco);
                                }
                            }
                        }


                        // Setting contrast
                        if (monitor.color.isSucceededGetMaxContrast == true)
                        {
                            if (contrastPercentage != null)
                            {
                                // The saved fraction is scaled to this monitor's range and rounded
                                // up: 0.5 with a maxContrast of 255 gives ceil(127.5) = 128.
                                // Monitors whose max contrast could not be read get no contrast
                                // write.
                                var contrast = (uint)Math.Ceiling(contrastPercentage.Value * monitor.color.maxContrast);
                                App.appController.monitorController.setContrast(monitor.serial, monitor.product, contrast);
                            }
                        }

                        // Setting colorTemperature
                        if (colorTemperature != null)
                        {
                            // Zero is treated as "no temperature" and is not sent, the same as
                            // null.
                            if (colorTemperature > 0)
                            {
                                App.appController.monitorController.setColorTemperature(monitor.serial, monitor.product, colorTemperature.Value);
                            }
                        }

                        // Setting gamma
                        if (gamma != null)
                        {
                            // Only positive gamma values are normally sent. A value within 0.01 of
                            // -1 is also sent, but only to monitors whose product string equals
                            // one specific model.
                            if (gamma > 0 || (Math.Abs(-1 - gamma.Value) < 0.01 && monitor.product == "EV4340X"))
                            {
                                App.appController.monitorController.setGamma(monitor.serial, monitor.product, gamma.Value);
                            }
                        }

                        // Save
                        App.appController.monitorController.save(monitor.serial, monitor.product);
                    }
                    else
                    {
                        // Logged only; this monitor is not added to either notification list.
                        App.appController.logController.logger.Info("My Color Monitor: " + monitor.formattedName + " Result: InvalidFactoryPanelLuminance");
                    }
                }
            });

            // key lock通知
            if (keyLockedMonitorsStr.Count > 0)
            {
                // Names are appended in the order the parallel iterations finished, each on its
                // own line below the fixed message.
                string noticeMessage = AppStrings.myColorSettingNotificationKeyLock;
                foreach (string monitorName in keyLockedMonitorsStr)
                {
                    noticeMessage = noticeMessage + "\n" + monitorName;
                }
                App.notifyIcon.showNoptificationMessage(AppStrings.myColorSettingNotificationTitle, noticeMessage);
            }

            // DICOM通知
            if (noDICOMMonitorsStr.Count > 0)
            {
                // Built the same way as the key-lock message, but shown as a separate
                // notification.
                string noticeMessage = AppStrings.myColorSettingNotificationDICOM;
                foreach (string monitorName in noDICOMMonitorsStr)
                {
                    noticeMessage = noticeMessage + "\n" + monitorName;
                }
                App.notifyIcon.showNoptificationMessage(AppStrings.myColorSettingNotificationTitle, noticeMessage);
            }

            App.notifyIcon?.toogleMyColorSettingMenuItem(true);
        }

        /// <summary>
        /// Recomputes and caches monitor.color.maxCandela from the monitor's factory measured
        /// candela and its current gains read over the wire. calcSlaveBrightness reads that cached
        /// value, so this must run first. It returns false, leaving the cache untouched, when the
        /// measurement is missing, the gains cannot be read or the calculation fails.
        /// </summary>
        private bool updateMaxCandela(Monitor monitor)
        {
            if (monitor.color.isSucceededGetMeasuredCandela == true)
            {
                var gain = App.appController.monitorController.getGain(monitor.serial, monitor.product);
                if (gain != null)
                {
                    uint rGain = gain.Item1;
                    uint gGain = gain.Item2;
                    uint bGain = gain.Item3;

                    App.appController.logController.logger.Debug("rGain: " + rGain);
                    App.appController.logController.logger.Debug("gGain: " + gGain);
                    App.appController.logController.logger.Debug("bGain: " + bGain);

                    double maxCandela = 0;
                    if (calcMaxCandelaOfCurrentGain(monitor.color.rMeasuredCandela, monitor.color.gMeasuredCandela, monitor.color.bMeasuredCandela, rGain, gGain, bGain, monitor.color.maxGain, out maxCandela))
                    {
                        monitor.color.maxCandela = maxCandela;
                        return true;
                    }
                }
            }
            else
            {
                App.appController.logController.logger.Info("MyColor(updateMaxCandela) Monitor: " + monitor.formattedName + " Result: InvalidFactoryPanelLuminance");
            }
            return false;
        }

        /// <summary>
        /// Computes max candela for the monitor the config was captured from, using only the values
        /// saved in the config rather than a live reading, so it works even when that monitor is
        /// disconnected. All seven saved values must be present.
        /// </summary>
        private bool updateMaxCandela(ref double maxCandela)
        {
            var myColorSettingConfig = App.appController.settingController.myColorSettingConfig;
            if (myColorSettingConfig.rMeasuredCandela != null &&
                myColorSettingConfig.gMeasuredCandela != null &&
                myColorSettingConfig.bMeasuredCandela != null &&
                myColorSettingConfig.rGain != null &&
                myColorSettingConfig.gGain != null &&
                myColorSettingConfig.bGain != null &&
                myColorSettingConfig.maxGain != null)
            {
                if (calcMaxCandelaOfCurrentGain(myColorSettingConfig.rMeasuredCandela.Value, myColorSettingConfig.gMeasuredCandela.Value, myColorSettingConfig.bMeasuredCandela.Value, myColorSettingConfig.rGain.Value, myColorSettingConfig.gGain.Value, myColorSettingConfig.bGain.Value, myColorSettingConfig.maxGain.Value, out maxCandela))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scales each channel's measured candela by its gain over maxGain raised to the power 2.2,
        /// then sums the channels. At full gain every factor is 1, so measured values of 60, 180
        /// and 20 give 260. At half gain each factor is about 0.218, so the sum drops to about
        /// 56.6.
        /// </summary>
        private bool calcMaxCandelaOfCurrentGain(double rMeasuredCandela, double gMeasuredCandela, double bMeasuredCandela, uint rGain, uint gGain, uint bGain, uint maxGain, out double maxCandela)
        {
            App.appController.logController.logger.Debug("calcMaxCandelaOfCurrentGain: " + rMeasuredCandela + ", " + gMeasuredCandela + ", " + bMeasuredCandela + ", " + rGain + ", " + gGain + ", " + bGain + ", " + maxGain);

            double tempR;
            double tempG;
            double tempB;
            maxCandela = 0;

            // A zero maxGain would divide by zero, so it reports failure with maxCandela left at
            // 0.
            if (maxGain == 0)
            {
                return false;
            }

            double pow = Math.Pow((rGain / (double)maxGain), 2.2);
            tempR = rMeasuredCandela * pow;

            pow = Math.Pow((gGain / (double)maxGain), 2.2);
            tempG = gMeasuredCandela * pow;

            pow = Math.Pow((bGain / (double)maxGain), 2.2);
            tempB = bMeasuredCandela * pow;

            App.appController.logController.logger.Debug("tempR: " + tempR);
            App.appController.logController.logger.Debug("tempG: " + tempG);
            App.appController.logController.logger.Debug("tempB: " + tempB);

            maxCandela = (tempR + tempG + tempB);
            // A zero total, for example from all gains at 0, reports failure, so callers never
            // divide by a zero max candela.
            if (maxCandela == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a brightness level on the reference monitor into candela, using the first
        /// capability whose product matches. It fails with 0 when no capability matches, either
        /// maximum is zero, the measure type is not handled or the gamma table has no entry for the
        /// level.
        /// </summary>
        private bool calcMasterCandela(string product, uint usbPowerDelivery, uint masterBrightness, uint masterMaxBrightness, double masterMaxCandela, out double masterCandela)
        {
            MonitorCapability monitorCapability = null;
            foreach (MonitorCapability monitorCapabilityTemp in App.appController.capabilityController.monitorCapabilities)
            {
                if (product == monitorCapabilityTemp.product)
                {
                    monitorCapability = monitorCapabilityTemp;
                    break;
                }
            }
            if (monitorCapability == null)
            {
                masterCandela = 0;
                return false;
            }

            App.appController.logController.logger.Debug("calcMasterCandela: " + masterBrightness + ", " + masterMaxBrightness + ", " + masterMaxCandela);

            if (masterMaxBrightness == 0)
            {
                masterCandela = 0;
                return false;
            }
            if (masterMaxCandela == 0)
            {
                masterCandela = 0;
                return false;
            }

            switch (monitorCapability.measureType)
            {
                case MonitorCapability.MeasureType.Linear:
                    App.appController.logController.logger.Debug("Linear");
                    // Linear case: a max candela of 300, brightness 50 and max brightness 100 give
                    // 300 × 50 / 100 = 150 candela.
                    masterCandela = masterMaxCandela * masterBrightness / masterMaxBrightness;
                    return true;

                case MonitorCapability.MeasureType.GammaCurve:
                    App.appController.logController.logger.Debug("GammaCurve");
                    String usbPowerDeliveryStr = string.Empty;
                    // The numeric value is cast to the enum and mapped to a table key; any value
                    // other than High, including unknown ones, uses the "normal" table.
                    switch ((MonitorCapability.USBPowerDeliveryType)(int)(usbPowerDelivery))
                    {
                        case MonitorCapability.USBPowerDeliveryType.Normal:
                            usbPowerDeliveryStr = "normal";
                            break;
                        case MonitorCapability.USBPowerDeliveryType.High:
                            usbPowerDeliveryStr = "high";
                            break;
                        default:
                            usbPowerDeliveryStr = "normal";
                            break;
                    }
                    App.appController.logController.logger.Debug("usbPowerDeliveryStr: " + usbPowerDeliveryStr);
                    // Gamma case: the table gives a fraction of max candela for each brightness
                    // level, so 0.5 at level 50 with a max of 300 gives 150. The level must be an
                    // exact key; there is no interpolation.
                    if (monitorCapability.fGammaXs.ContainsKey(usbPowerDeliveryStr) && monitorCapability.fGammaXs[usbPowerDeliveryStr].ContainsKey(masterBrightness))
                    {
                        App.appController.logController.logger.Debug("fGammaXs[" + masterBrightness + "+]: " + monitorCapability.fGammaXs[usbPowerDeliveryStr][masterBrightness]);
                        masterCandela = masterMaxCandela * monitorCapability.fGammaXs[usbPowerDeliveryStr][masterBrightness];
                        return true;
                    }
                    break;
            }
            masterCandela = 0;
            return false;
        }

        /// <summary>
        /// Inverse of calcMasterCandela for another monitor: finds the brightness level on that
        /// monitor that produces masterCandela. It uses the monitor's own capability and USB power
        /// delivery mode, and fails with 0 when its max candela is zero or its table is missing.
        /// </summary>
        private bool calcSlaveBrightness(double masterCandela, Monitor monitor, uint slaveMaxBrightness, double slaveMaxCandela, out uint slaveBrightness)
        {
            App.appController.logController.logger.Debug("                                                                                                                                                                                                                                                      calcSlaveBrightness: " + masterCandela + ", " + slaveMaxBrightness + ", " + slaveMaxCandela);
            if (slaveMaxCandela == 0)
            {
                slaveBrightness = 0;
                return false;
            }

            switch (monitor.monitorCapability.measureType)
            {
                case MonitorCapability.MeasureType.Linear:
                    App.appController.logController.logger.Debug("Linear");
                    // A max brightness of 100, master candela of 150 and slave max candela of 250
                    // give round(60) = 60. A master candela of 300 would give 120, which is capped
                    // at 100 just below.
                    slaveBrightness = (uint)Math.Round((slaveMaxBrightness * masterCandela / slaveMaxCandela));
                    // 四捨五入した場合だけ最大値を超えることがある
                    if (slaveBrightness > slaveMaxBrightness)
                    {
                        App.appController.logController.logger.Debug("slaveBrightness: " + slaveBrightness);
                        slaveBrightness = slaveMaxBrightness;
                    }
                    return true;

                case MonitorCapability.MeasureType.GammaCurve:
                    App.appController.logController.logger.Debug("GammaCurve");
                    String usbPowerDeliveryStr = string.Empty;
                    switch (monitor.usbPowerDelivery)
                    {
                        case MonitorCapability.USBPowerDeliveryType.Normal:
                            usbPowerDeliveryStr = "normal";
                            break;
                        case MonitorCapability.USBPowerDeliveryType.High:
                            usbPowerDeliveryStr = "high";
                            break;
                        default:
                            usbPowerDeliveryStr = "normal";
                            break;
                    }
                    App.appController.logController.logger.Debug("usbPowerDeliveryStr: " + usbPowerDeliveryStr);
                    if (monitor.monitorCapability.fGammaXs.ContainsKey(usbPowerDeliveryStr) == true)
                    {
                        // The ratio of master candela to this monitor's max candela is matched
                        // against the table, so 150 / 250 = 0.6 picks the level whose fraction is
                        // nearest 0.6. A ratio above 1 picks the highest level.
                        slaveBrightness = MyColorSettingController.getNearIndex(masterCandela / slaveMaxCandela, monitor.monitorCapability.fGammaXs[usbPowerDeliveryStr]);
                        return true;
                    }
                    break;
            }
            slaveBrightness = 0;
            return false;
        }

        /// <summary>
        /// Writes the matched level only when it differs from the current one. It returns true only
        /// after a successful write, so an unchanged level, an unreadable current level or a failed
        /// calculation all return false.
        /// </summary>
        private bool setSlaveBrightness(double masterCandela, Monitor slaveMonitor)
        {
            uint slaveBrightness = 0;
            if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness))
            {
                App.appController.logController.logger.Debug("slave brightness: " + slaveBrightness);
                var currentBrightness = App.appController.monitorController.getBrightness(slaveMonitor.serial, slaveMonitor.product);
                if (currentBrightness != null)
                {
                    if (currentBrightness != slaveBrightness)
                    {
                        if (App.appController.monitorController.setBrightness(slaveMonitor.serial, slaveMonitor.product, slaveBrightness) == true)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites the saved auto eco view brightness points in place so that each gives the same
        /// candela on slaveMonitor as on the reference monitor. The same object is returned, and a
        /// null return can come after some points were already rewritten, which is why the caller
        /// restores them.
        /// </summary>
        private MyColorSettingConfig convertAutoEcoViewSerttingsBrightness(MyColorSettingConfig myColorSettingConfig, Monitor slaveMonitor)
        {
            double masterMaxCandela = 0;
            double masterCandela = 0;
            uint slaveBrightness = 0;

            if (updateMaxCandela(ref masterMaxCandela) == false)
            {
                return null;
            }

            // Its result is not checked; the slave conversions below use whatever maxCandela the
            // monitor holds after this call.
            updateMaxCandela(slaveMonitor);

            // Three-point settings convert their max, min and inflection points, each through
            // reference candela and then the slave level. The .Value reads expect those points,
            // usbPowerDelivery and maxBrightness to be saved.
            if (myColorSettingConfig.autoEcoViewSettings.autoEcoViewType == AutoEcoViewSettings.AutoEcoViewType.TYPE_3POINTS)
            {
                if (calcMasterCandela(myColorSettingConfig.product, myColorSettingConfig.usbPowerDelivery.Value, myColorSettingConfig.autoEcoViewSettings.maxPointBrightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela) == false)
                {
                    return null;
                }
                if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness) == false)
                {
                    return null;
                }
                myColorSettingConfig.autoEcoViewSettings.maxPointBrightness = slaveBrightness;

                if (calcMasterCandela(myColorSettingConfig.product, myColorSettingConfig.usbPowerDelivery.Value, myColorSettingConfig.autoEcoViewSettings.minPointBrightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela) == false)
                {
                    return null;
                }
                if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness) == false)
                {
                    return null;
                }
                myColorSettingConfig.autoEcoViewSettings.minPointBrightness = slaveBrightness;

                if (calcMasterCandela(myColorSettingConfig.product, myColorSettingConfig.usbPowerDelivery.Value, myColorSettingConfig.autoEcoViewSettings.inflectionPointBrightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela) == false)
                {
                    return null;
                }
                if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness) == false)
                {
                    return null;
                }
                myColorSettingConfig.autoEcoViewSettings.inflectionPointBrightness = slaveBrightness;
            }
            else if (myColorSettingConfig.autoEcoViewSettings.autoEcoViewType == AutoEcoViewSettings.AutoEcoViewType.TYPE_VER2)
            {
                // The second-version type converts only its bright and dark points, in the same
                // two-step way.
                if (calcMasterCandela(myColorSettingConfig.product, myColorSettingConfig.usbPowerDelivery.Value, myColorSettingConfig.autoEcoViewSettings.brightPointBrightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela) == false)
                {
                    return null;
                }
                if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness) == false)
                {
                    return null;
                }
                myColorSettingConfig.autoEcoViewSettings.brightPointBrightness = slaveBrightness;

                if (calcMasterCandela(myColorSettingConfig.product, myColorSettingConfig.usbPowerDelivery.Value, myColorSettingConfig.autoEcoViewSettings.darkPointBrightness.Value, myColorSettingConfig.maxBrightness.Value, masterMaxCandela, out masterCandela) == false)
                {
                    return null;
                }
                if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, out slaveBrightness) == false)
                {
                    return null;
                }
                myColorSettingConfig.autoEcoViewSettings.darkPointBrightness = slaveBrightness;
            }
            // For any other type the config comes back unchanged, with no point converted.
            return myColorSettingConfig;
        }

        /// <summary>
        /// Snapshots a monitor's live settings into a new config. With a null monitor, only the two
        /// flags are set. Values that do not apply to the current color mode stay null, and
        /// applyMyColorSettings then skips them.
        /// </summary>
        public MyColorSettingConfig createSetting(bool isEnabled, bool isAutoApply, Monitor monitor)
        {
            var myColorSetting = new MyColorSettingConfig();

            myColorSetting.isEnabled = isEnabled;
            myColorSetting.isAutoApply = isAutoApply;
            if (monitor != null)
            {
                String serial = monitor.serial;
                String product = monitor.product;

                // Empty identifiers are rejected up front, because serial and product are later
                // used to find the reference monitor again.
                if (serial == "" || product == "")
                {
                    throw new InvalidOperationException("Failed to create MyColor configuration. Monitor may have invalid product or serial information.");
                }

                // Fails with a communication error rather than saving partial values read from a
                // monitor that is off or has no known signal.
                if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(serial, product) == false)
                {
                    App.appController.logController.logger.Debug("Failed to save My color settings. power status off or signal unknown.");
                    throw new ViewModels.Shim.EmcException("Monitor communication failed", Libs.Emerror.NativeMethods.EmError.EM_FAILED);
                }

                uint? colorModeId = App.appController.monitorController.getColorMode(serial, product);

                uint? brightness = null;
                // Brightness is saved only when auto eco view is off and the mode is in the list,
                // since with auto eco view on the monitor sets its own brightness.
                bool isAutoEcoViewEnabled = App.appController.monitorController.getAutoEcoView(serial, product);
                if (isAutoEcoViewEnabled == false)
                {
                    if (colorModeId == (uint)MonitorCapability.ColorModeType.Custom01 ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Custom02 ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Standard ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Paper ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Text ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Theatre ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Game ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Photo ||
                        colorModeId == (uint)MonitorCapability.ColorModeType.Cinema)
                    {
                        brightness = App.appController.monitorController.getBrightness(serial, product);
                    }
                }

                double? contrastPercentage = null;
                // Contrast is read as a fraction and truncated to two decimals, so 0.4567 becomes
                // 0.45, the same rounding applyMyColorSettings uses.
                if (colorModeId == (uint)MonitorCapability.ColorModeType.Custom01 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Custom02 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Text ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Theatre)
                {
                    contrastPercentage = App.appController.monitorController.getContrastForPercentage(serial, product);
                    contrastPercentage = Math.Floor((double)(contrastPercentage * 100)) / 100.0d;
                }

                uint? colorTemperature = null;
                if (colorModeId == (uint)MonitorCapability.ColorModeType.Custom01 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Custom02 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Paper ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Text ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Theatre ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Game ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Photo ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Cinema)
                {
                    colorTemperature = App.appController.monitorController.getColorTemperature(serial, product);
                }

                double? gamma = null;
                // Gamma is captured for a narrower set of modes than color temperature, and stays
                // null for all others.
                if (colorModeId == (uint)MonitorCapability.ColorModeType.Custom01 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Custom02 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Theatre ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Game)
                {
                    gamma = App.appController.monitorController.getGamma(serial, product);
                }

                AutoEcoViewSettings autoEcoViewSettings = null;
                if (colorModeId == (uint)MonitorCapability.ColorModeType.Custom01 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Custom02 ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Standard ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Paper ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Text ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Theatre ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Game ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Photo ||
                    colorModeId == (uint)MonitorCapability.ColorModeType.Cinema)
                {
                    autoEcoViewSettings = App.appController.monitorController.getAutoEcoViewDetailSettings(serial, product);
                    // The live on or off state overrides whatever the detail settings report, so
                    // the saved object carries both the points and the enabled flag.
                    autoEcoViewSettings.isAutoEcoViewEnabled = isAutoEcoViewEnabled;
                }

                // The gains are saved together with the measured candela below, which lets
                // updateMaxCandela(ref) recompute this monitor's max candela later without reading
                // it again.
                var gain = App.appController.monitorController.getGain(serial, product);
                if (gain != null)
                {
                    uint rGain = gain.Item1;
                    uint gGain = gain.Item2;
                    uint bGain = gain.Item3;
                    myColorSetting.rGain = rGain;
                    myColorSetting.gGain = gGain;
                    myColorSetting.bGain = bGain;
                }

                myColorSetting.serial = serial;
                myColorSetting.product = product;
                myColorSetting.usbPowerDelivery = (uint)monitor.usbPowerDelivery;
                // Reads .Value directly, so a null color mode from the monitor makes this throw
                // InvalidOperationException instead of saving.
                myColorSetting.colorMode = colorModeId.Value;

                myColorSetting.brightness = brightness;
                myColorSetting.contrast = contrastPercentage;
                myColorSetting.colorTemperature = colorTemperature;
                myColorSetting.gamma = gamma;

                myColorSetting.rMeasuredCandela = monitor.color.rMeasuredCandela;
                myColorSetting.gMeasuredCandela = monitor.color.gMeasuredCandela;
                myColorSetting.bMeasuredCandela = monitor.color.bMeasuredCandela;
                myColorSetting.maxGain = monitor.color.maxGain;
                myColorSetting.maxBrightness = monitor.color.maxBrightness;

                myColorSetting.autoEcoViewSettings = autoEcoViewSettings;
            }

            return myColorSetting;
        }

        /// <summary>
        /// Orders the supported monitors for auto eco view sync. The order is: the configured
        /// monitor itself, then other monitors of the same product in list order, then the primary
        /// monitor, then the rest sorted by product plus serial. Each monitor appears once, because
        /// every match is removed from the working list.
        /// </summary>
        public List<Monitor> getAutoEcoViewPrioritySortedMonitors()
        {
            var myColorSettingConfig = App.appController.settingController.myColorSettingConfig;

            List<Monitor> autoEcoViewPrioritySortedMonitors = new List<Monitor>();

            // 対象モニタリストを構築
            List<Monitor> sortedMonitors = App.appController.monitorController.supportedMonitorList();

            // 優先モニタ
            Monitor temp = sortedMonitors.Find(
                delegate(Monitor monitor)
                {
                    // Both product and serial must match, so a different unit of the same model is
                    // not picked here.
                    return monitor.product == myColorSettingConfig.product && monitor.serial == myColorSettingConfig.serial;
                }
            );
            if (temp != null)
            {
                autoEcoViewPrioritySortedMonitors.Add(temp);
                sortedMonitors.Remove(temp);
            }

            // 優先モデル
            List<Monitor> temps = sortedMonitors.FindAll(
                delegate(Monitor monitor)
                {
                    // At most one monitor per stage is taken for the exact and primary matches,
                    // but every remaining monitor of the saved product is taken here.
                    return monitor.product == myColorSettingConfig.product;
                }
            );
            foreach (Monitor monitor in temps)
            {
                autoEcoViewPrioritySortedMonitors.Add(monitor);
                sortedMonitors.Remove(monitor);
            }

            // primaryモニタ
            temp = sortedMonitors.Find(
                delegate(Monitor monitor)
                {
                    // Checked only after the product stages, so a primary monitor of the saved
                    // product has already been placed earlier.
                    return monitor.primary == true;
                }
            );
            if (temp != null)
            {
                autoEcoViewPrioritySortedMonitors.Add(temp);
                sortedMonitors.Remove(temp);
            }

            // それ以外
            Func<Monitor, string> sortKeySelector = (monitor => monitor.product + monitor.serial);
            // Sorting by the concatenated product and serial makes the order of the remaining
            // monitors stable between calls, whatever order the monitor list returns.
            var otherMonitors = sortedMonitors.OrderBy(sortKeySelector).ToList();
            foreach (Monitor monitor in otherMonitors)
            {
                autoEcoViewPrioritySortedMonitors.Add(monitor);
            }

            return autoEcoViewPrioritySortedMonitors;
        }
    }
}
