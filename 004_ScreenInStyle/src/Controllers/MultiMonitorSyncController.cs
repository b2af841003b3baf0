/*
 * Watches input reports from monitors to detect when the user changes picture settings on one
 * monitor, then copies that monitor's color mode, brightness, contrast, color temperature and
 * gamma to the other supported monitors. It also matches the brightness of other monitors to the
 * single monitor that has auto EcoView on. onReport and RequestMultiMonitorSync fill the shared
 * _reports slots; doWork, on each call and under the monitor controller's lock, consumes them once
 * a one-second quiet period has passed. Brightness is matched by luminance rather than by level:
 * updateMaxCandela and calcMasterCandela turn the master's level into candela, and
 * calcSlaveBrightness and setSlaveBrightness turn that candela back into a level for each slave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ScreenInStyle.Models;
using Monitor = ScreenInStyle.Models.Monitor;

namespace ScreenInStyle.Controllers {
  public class MultiMonitorSyncController {
    /// <summary>
    /// Each member is a single bit, so several buttons can be combined in one value by OR-ing them.
    /// </summary>
    public enum PressedButton : byte {
      NotPressed = 0x00,
      Index0 = 0x01,
      Index1 = 0x02,
      Index2 = 0x04,
      Index3 = 0x08,
      Index4 = 0x10,
      Index5 = 0x20,
      Index6 = 0x40,
    }

    /// <summary>
    /// Single-bit values, so several reported parameters can be combined in one value.
    /// </summary>
    public enum ReportedParam : byte {
      NotReported = 0,
      Mode = 0x01,
      Brightness = 0x02,
      Contrast = 0x04,
      ColorTemperature = 0x08,
      Gamma = 0x10,
    }

    /// <summary>
    /// Walks the entries in the dictionary's enumeration order and tracks the absolute distance to
    /// value. As soon as the distance stops shrinking, it returns the current key minus one, which
    /// is the previous entry only when keys are consecutive integers enumerated in ascending order.
    /// Example: keys 0..3 with values 0.0, 0.2, 0.5, 0.9 and value 0.45 give distances 0.45, 0.25,
    /// 0.05, then 0.45 at key 3, so it returns 2. Because the test is &gt;=, a tie keeps the
    /// earlier key. If the distance shrinks all the way to the end, the largest key is returned.
    /// </summary>
    private static uint getNearIndex(double value, Dictionary<uint, double> fGammaX) {
      App.appController.logController.logger.Debug("value: " + value);
      // A ratio above 1.0 means the requested luminance exceeds what this table reaches, so the
      // highest key is used.
      if (value > 1.0) {
        return fGammaX.Keys.Max();
      }
      var diff = double.MaxValue;
      foreach (var e in fGammaX) {
        var tempDiff = Math.Abs(e.Value - value);
        if (tempDiff >= diff) {
          var nearIndex = (uint)(e.Key - 1);
          App.appController.logController.logger.Debug("NearIndex: " + nearIndex);
          return nearIndex;
        }
        diff = tempDiff;
      }
      App.appController.logController.logger.Debug("fGammaX.Keys.Max(): " + fGammaX.Keys.Max());
      return fGammaX.Keys.Max();
    }

    public enum ReportType {
      Button,
      ColorModeChange,
    }
    /// <summary>
    /// Holds at most one pending report per type, and null means none is pending. A ColorModeChange
    /// report is only ever stored while a Button report for the same monitor exists.
    /// </summary>
    private Dictionary<ReportType, Report> _reports;

    public MultiMonitorSyncController() {
      init();
      return;
    }

    /// <summary>
    /// Both keys are inserted as null so that onReport and doWork can use the indexer directly
    /// without a missing-key exception. A zero timestamp makes the first auto EcoView check in
    /// doWork run at once, because now minus 0 exceeds two seconds.
    /// </summary>
    public void init() {
      _reports = new Dictionary<ReportType, Report>();
      _reports[ReportType.Button] = null;
      _reports[ReportType.ColorModeChange] = null;
      _previousAutoEcoViewDateTime = 0;
      return;
    }

    public void start() {
      return;
    }

    /// <summary>
    /// Runs two independent checks on each report, keyed by HID page and usage. The first check
    /// records button activity, and the second records a color change. One report can satisfy both
    /// checks. For usage 0x3D the first byte of pcdata must exist, and the report counts as a
    /// button press when its 0x40 bit is clear. For usage 0x147 the report counts when InputReport
    /// decodes any pressed key other than Key6.
    /// </summary>
    public void onReport(string serial, string product, ushort page, ushort usage, byte[] pcdata) {
      if (App.appController.windowController.isSetting()) {
        return; // ボタン設定中は変更点を記録しない
      }
      bool isPageUsageUsable = false;
      bool isButtonUsed = false;
      if ((page == 0xFF01) && (usage == 0x3D)) {
        isPageUsageUsable = true;
        isButtonUsed = ((pcdata[0] & 0x40) == 0);
      } else if ((page == 0xFF01) && (usage == 0x147)) {
        var input = new InputReport(pcdata);
        isPageUsageUsable = (input.PressedKey != PressedKey.None);
        isButtonUsed = (!input.PressedKey.HasFlag(PressedKey.Key6));
      }
      if (isPageUsageUsable && isButtonUsed) {
        // While a Button report is pending, only presses on that same monitor refresh it, and
        // presses on other monitors are ignored. The first monitor pressed stays the master until
        // doWork clears the slot.
        if (_reports[ReportType.Button] != null) {
          var monitorKey = Monitor.getKey(serial, product);
          if (_reports[ReportType.Button].buttonPressedMonitorKey == monitorKey) {
            // Refreshing both timestamps restarts the one-second quiet period that doWork waits
            // for.
            _reports[ReportType.Button].previousPressedDateTime = DateTime.Now.Ticks;
            _reports[ReportType.Button].previousColorDateTime = DateTime.Now.Ticks;
            App.appController.logController.logger.Debug("Report Button overwrite: " + serial + " " + product);
          }
        } else {
          // A new report records the monitor key and sets both timestamps to now, so no sync can
          // happen for at least one second.
          var report = new Report(serial, product);
          report.buttonPressedMonitorKey = Monitor.getKey(serial, product);
          report.previousPressedDateTime = DateTime.Now.Ticks;
          report.previousColorDateTime = DateTime.Now.Ticks;
          _reports[ReportType.Button] = report;
          App.appController.logController.logger.Debug("Report Button: " + serial + " " + product);
        }
      }
      // The listed page and usage pairs always count as a color change. The 0xFF01/0x147 report
      // counts only when its decoded Parameters include the Color flag.
      bool isPageUsageUsable2 = false;
      if (
        ((page == 0xFF00) && (usage == 0x15))
        || ((page == 0x0082) && (usage == 0x10))
        || ((page == 0x0082) && (usage == 0x12))
        || ((page == 0xFF00) && (usage == 0x07))
        || ((page == 0xFF00) && (usage == 0x66))
      ) {
        isPageUsageUsable2 = true;
      } else if ((page == 0xFF01) && (usage == 0x147)) {
        var input = new InputReport(pcdata);
        isPageUsageUsable2 = input.Parameters.HasFlag(InputReportChangedParameter.Color);
      }
      if (isPageUsageUsable2) {
        // A color change is kept only for the monitor that owns the pending Button report. Without
        // a Button report, the change is dropped.
        if (_reports[ReportType.Button] != null) {
          var monitorKey = Monitor.getKey(serial, product);
          if (_reports[ReportType.Button].buttonPressedMonitorKey == monitorKey) {
            App.appController.logController.logger.Debug("Report ColorModeChange: " + serial + " " + product);
            // Any earlier ColorModeChange report is replaced; doWork only compares its serial and
            // product. Updating previousColorDateTime extends the quiet period.
            var report = new Report(serial, product);
            _reports[ReportType.ColorModeChange] = report;
            _reports[ReportType.Button].previousColorDateTime = DateTime.Now.Ticks;
          }
        }
      }
      return;
    }

    /// <summary>
    /// Fills both slots at once for the chosen monitor and overwrites any pending reports. As a
    /// result, the first doWork call at least one second later syncs from this monitor without any
    /// hardware reports.
    /// </summary>
    public void RequestMultiMonitorSync(string selectedSerial, string selectedProduct) {
              var report = new Report(selectedSerial, selectedProduct);
              report.buttonPressedMonitorKey = Monitor.getKey(selectedSerial, selectedProduct);
              report.previousPressedDateTime = DateTime.Now.Ticks;
              report.previousColorDateTime = DateTime.Now.Ticks;
              _reports[ReportType.Button] = report;
              App.appController.logController.logger.DebugFormat("Make Report Button: {0} {1}", selectedSerial, selectedProduct);
              var report2 = new Report(selectedSerial, selectedProduct);
              _reports[ReportType.ColorModeChange] = report2;
              App.appController.logController.logger.DebugFormat("Make Report ColorModeChange: {0} {1}", selectedSerial, selectedProduct);
    }

    /// <summary>
    /// Runs two independent jobs while holding the monitor controller's lockObject: first the
    /// button-triggered full sync, then the periodic auto EcoView brightness sync.
    /// </summary>
    public void doWork() {
      if (App.appController.windowController.isSetting()) {
        return; // ボタン設定中はレポートが記録されない
      }
      lock (App.appController.monitorController.lockObject) {
        if (_reports[ReportType.Button] != null) {
          // A stored tick value in the future, for example after the system clock is set back, is
          // clamped to now. Otherwise the elapsed difference would stay negative and the sync
          // would be held back.
          if (_reports[ReportType.Button].previousPressedDateTime > DateTime.Now.Ticks) {
            _reports[ReportType.Button].previousPressedDateTime = DateTime.Now.Ticks;
          }
          if (_reports[ReportType.Button].previousColorDateTime > DateTime.Now.Ticks) {
            _reports[ReportType.Button].previousColorDateTime = DateTime.Now.Ticks;
          }
          // 10,000,000 ticks is one second, since a tick is 100 ns. Both the last press and the
          // last color change must be at least one second old. Example: a press at 0 s and a color
          // change at 0.6 s let the sync run on the first call after 1.6 s.
          if (DateTime.Now.Ticks - _reports[ReportType.Button].previousPressedDateTime >= 10000000) {
            if (DateTime.Now.Ticks - _reports[ReportType.Button].previousColorDateTime >= 10000000) {
              App.appController.logController.logger.Debug("doWork Button: " + (DateTime.Now.Ticks - _reports[ReportType.Button].previousPressedDateTime) + ", " + (DateTime.Now.Ticks - _reports[ReportType.Button].previousColorDateTime));
              // With only a Button report pending, nothing is synced and no circadian report is
              // added; the slots are still cleared below.
              if (_reports[ReportType.ColorModeChange] != null) {
                var serial = _reports[ReportType.Button].serial;
                var product = _reports[ReportType.Button].product;
                // The master is the monitor that both reports name; if they differ, no monitor is
                // changed.
                if ((serial == _reports[ReportType.ColorModeChange].serial)
                    && (product == _reports[ReportType.ColorModeChange].product)) {
                  App.appController.logController.logger.Debug("Button: " + serial + " " + product);
                  var masterMonitor = App.appController.monitorController.getMonitor(serial, product);
                  if (masterMonitor.color.isSucceededGetMeasuredCandela) {
                    if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(serial, product)) {
                      var colorModeId = App.appController.monitorController.getColorMode(serial, product);
                      var brightness = App.appController.monitorController.getBrightness(serial, product);
                      var contrast = App.appController.monitorController.getContrastForPercentage(serial, product);
                      // Truncates the contrast fraction to two decimals: 0.678 becomes 67.8,
                      // floored to 67, then divided to 0.67. Slaves later scale this fraction by
                      // their own maximum contrast.
                      double? contrastPercentage = (contrast != null) ? Math.Floor(contrast.Value * 100) / 100 : (double?)null;
                      var colorTemperature = App.appController.monitorController.getColorTemperature(serial, product);
                      var gamma = App.appController.monitorController.getGamma(serial, product);
                      // All five master values must be readable. If any is null, no slave is
                      // touched, but the circadian report is still added and the slots are
                      // cleared.
                      if (           colorModeId != null
                          && brightness != null
                          && contrastPercentage != null
                          && colorTemperature != null
                          && gamma != null
                      ) {
                        App.appController.logController.logger.Debug("master colorModeId: " + colorModeId);
                        App.appController.logController.logger.Debug("master brightness: " + brightness);
                        App.appController.logController.logger.Debug("master contrastPercentage: " + contrastPercentage);
                        App.appController.logController.logger.Debug("master colorTemperature: " + colorTemperature);
                        App.appController.logController.logger.Debug("master gamma: " + gamma);
                        // The master's maximum candela is recomputed from its current gains on
                        // every sync before its level is converted to candela.
                        if (updateMaxCandela(masterMonitor)) {
                          App.appController.logController.logger.Debug("master max candela: " + masterMonitor.color.maxCandela);
                          double masterCandela = 0.0;
                          if (calcMasterCandela(masterMonitor, brightness.Value, masterMonitor.color.maxBrightness, masterMonitor.color.maxCandela, ref masterCandela)) {
                            App.appController.logController.logger.Debug("master candela: " + masterCandela);
                            // All other supported monitors run in parallel, and the master is
                            // skipped by comparing serial and product. For each slave, the steps
                            // run in a fixed order: hide the OSD, then color mode, brightness,
                            // contrast, color temperature and gamma, then save.
                            Parallel.ForEach(App.appController.monitorController.supportedMonitorList(), (monitor) => {
                              if ((monitor.serial != serial) || (monitor.product != product)) {
                                App.appController.logController.logger.Debug("slave: " + monitor.serial + " " + monitor.product);
                                if (monitor.color.isSucceededGetMeasuredCandela) {
                                  if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product)) {
                                    App.appController.monitorController.hideOsd(monitor.serial, monitor.product);
                                    if (App.appController.settingController.multiMonitorSyncConfig.colorMode) {
                                      // Color mode is written before brightness so that the gain
                                      // read in updateMaxCandela reflects the new mode.
                                      App.appController.monitorController.setColorMode(monitor.serial, monitor.product, colorModeId.Value);
                                      // ツールによってはモードを変更した直後にGainを取得できないため、待機する
                                      Thread.Sleep(500);
                                    }
                                    // Brightness is skipped when the slave has its own auto
                                    // EcoView on. Because of short-circuit evaluation,
                                    // updateMaxCandela, which reads gains and updates the slave's
                                    // maxCandela, runs only after both earlier checks pass.
                                    if (App.appController.settingController.multiMonitorSyncConfig.brightness
                                      && !App.appController.monitorController.getAutoEcoView(monitor.serial, monitor.product)
                                      && updateMaxCandela(monitor)
                                    ) {
                                      App.appController.logController.logger.Debug("slave max candela: " + monitor.color.maxCandela);
                                      setSlaveBrightness(masterMonitor, masterCandela, monitor);
                                    }
                                    if (App.appController.settingController.multiMonitorSyncConfig.contrast && monitor.color.isSucceededGetMaxContrast) {
                                      // Rounds up to a whole level: a fraction of 0.5 on a slave
                                      // with maximum contrast 255 gives 127.5, which becomes 128.
                                      uint slaveContrast = (uint)Math.Ceiling((contrastPercentage ?? 0) * monitor.color.maxContrast);
                                      App.appController.logController.logger.Debug("slave contrast: " + slaveContrast);
                                      App.appController.monitorController.setContrast(monitor.serial, monitor.product, slaveContrast);
                                    }
                                    if (App.appController.settingController.multiMonitorSyncConfig.colorTemperature) {
                                      if (colorTemperature > 0) { // 1つでも未サポートの色温度パラメータがあれば気温の色温度は 0 が返る
                                        App.appController.monitorController.setColorTemperature(monitor.serial, monitor.product, colorTemperature.Value);
                                      }
                                    }
                                    if (App.appController.settingController.multiMonitorSyncConfig.gamma) {
                                      // Positive gamma is always copied. A value within 0.01 of -1
                                      // is copied only to monitors with one specific product
                                      // string.
                                      if ((gamma > 0) || ((Math.Abs(-1 - gamma.Value) < 0.01) && (monitor.product == "EV4340X"))) {
                                        App.appController.monitorController.setGamma(monitor.serial, monitor.product, (double)gamma);
                                      }
                                    }
                                    // The slave is saved whenever any sync option is enabled, even
                                    // if that option's write was skipped for this monitor.
                                    if (App.appController.settingController.multiMonitorSyncConfig.colorMode
                                      || App.appController.settingController.multiMonitorSyncConfig.brightness
                                      || App.appController.settingController.multiMonitorSyncConfig.contrast
                                      || App.appController.settingController.multiMonitorSyncConfig.colorTemperature
                                      || App.appController.settingController.multiMonitorSyncConfig.gamma
                                    ) {
                                      App.appController.monitorController.save(monitor.serial, monitor.product);
                                    }
                                  }
                                } else {
                                  App.appController.logController.logger.Info("MultiMonitorSync(ColorModeChange) Target Monitor: " + monitor.formattedName + " Result: InvalidFactoryPanelLuminance");
                                }
                              }
                            });
                          }
                        }
                      }
                    }
                  } else {
                    App.appController.logController.logger.Info("MultiMonitorSync(ColorModeChange) Main Monitor: " + masterMonitor.formattedName + " Result: InvalidFactoryPanelLuminance");
                  }
                }
                // The circadian report is added for every pending ColorModeChange report,
                // including when the serial check failed or the master values could not be read.
                App.appController.logController.logger.Debug("addCircadianReport");
                // ColorModeChange でサークケージレポートを記録する
                App.appController.circadianController.addCircadianReport(false);
              }
              // Both slots are cleared after the quiet period whatever the outcome, so the next
              // press starts a new cycle.
              _reports[ReportType.Button] = null;
              _reports[ReportType.ColorModeChange] = null;
            }
          }
        }

        // 20,000,000 ticks is two seconds, so this sync runs at most once every two seconds. The
        // timestamp is reset at the end even when nothing was synced.
        if (App.appController.settingController.multiMonitorSyncConfig.autoEcoViewSync) {
          if (_previousAutoEcoViewDateTime > DateTime.Now.Ticks) {
            _previousAutoEcoViewDateTime = DateTime.Now.Ticks;
          }
          if (DateTime.Now.Ticks - _previousAutoEcoViewDateTime >= 20000000) {
            App.appController.logController.logger.Debug("doWork autoEcoViewSync: " + (DateTime.Now.Ticks - _previousAutoEcoViewDateTime));
            // Runs only when no button-triggered sync is pending and exactly one monitor reports
            // auto EcoView on. That monitor becomes the master.
            if ((_reports[ReportType.Button] == null) && (App.appController.monitorController.autoEcoViewOnMonitorCount() == 1)) {
              // The type pattern also rejects a null result.
              if (App.appController.monitorController.autoEcoViewOnMonitor() is Monitor masterMonitor) {
                App.appController.logController.logger.Debug("autoEcoViewSync: " + masterMonitor.serial + " " + masterMonitor.product);
                if (masterMonitor.color.isSucceededGetMeasuredCandela) {
                  if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(masterMonitor.serial, masterMonitor.product)) {
                    var brightness = App.appController.monitorController.getBrightness(masterMonitor.serial, masterMonitor.product);
                    if (brightness != null) {
                      App.appController.logController.logger.Debug("master brightness: " + brightness);
                      if (updateMaxCandela(masterMonitor)) {
                        App.appController.logController.logger.Debug("master max candela: " + masterMonitor.color.maxCandela);
                        double masterCandela = 0.0;
                        if (calcMasterCandela(masterMonitor, brightness.Value, masterMonitor.color.maxBrightness, masterMonitor.color.maxCandela, ref masterCandela)) {
                          App.appController.logController.logger.Debug("master candela: " + masterCandela);
                          Parallel.ForEach(App.appController.monitorController.supportedMonitorList(), (monitor) => {
                            if ((monitor.serial != masterMonitor.serial) || (monitor.product != masterMonitor.product)) {
                              App.appController.logController.logger.Debug("slave: " + monitor.serial + " " + monitor.product);
                              if (monitor.color.isSucceededGetMeasuredCandela) {
                                // Slaves with auto EcoView on, or without brightness support, are
                                // skipped. updateMaxCandela comes last so gains are read only for
                                // eligible slaves.
                                if (App.appController.monitorController.isPowerOnAndSignalNotUnknown(monitor.serial, monitor.product)
                                  && !App.appController.monitorController.getAutoEcoView(monitor.serial, monitor.product) // タブレットPC等でAutoEcoViewが有効な場合は影響を受けてBrightnessが低くなるため処理しない
                                  && App.appController.monitorController.isSupportedColorParam(monitor.serial, monitor.product, ColorMode.ColorParams.brightness)
                                  && updateMaxCandela(monitor)
                                ) {
                                  App.appController.logController.logger.Debug("slave max candela: " + monitor.color.maxCandela);
                                  setSlaveBrightness(masterMonitor, masterCandela, monitor);
                                }
                              } else {
                                App.appController.logController.logger.Info("MultiMonitorSync(AEV) Target Monitor: " + monitor.formattedName + " Result: InvalidFactoryPanelLuminance");
                              }
                            }
                          });
                        }
                      }
                    }
                  }
                } else {
                  App.appController.logController.logger.Info("MultiMonitorSync(AEV) Main Monitor: " + masterMonitor.formattedName + " Result: InvalidFactoryPanelLuminance");
                }
              }
            }
            _previousAutoEcoViewDateTime = DateTime.Now.Ticks;
          }
        }
      }
      return;
    }

    /// <summary>
    /// Reads the current RGB gains and stores the resulting maximum candela in
    /// monitor.color.maxCandela, which calcMasterCandela and calcSlaveBrightness then use. Returns
    /// false, leaving maxCandela unchanged, when there is no factory measurement, the gains cannot
    /// be read, or the computed value is zero.
    /// </summary>
    private bool updateMaxCandela(Monitor monitor) {
      if (monitor.color.isSucceededGetMeasuredCandela) {
        var ret = App.appController.monitorController.getGain(monitor.serial, monitor.product);
        if (ret != null) {
          var rGain = ret.Item1;
          var gGain = ret.Item2;
          var bGain = ret.Item3;
          App.appController.logController.logger.Debug("rGain: " + rGain);
          App.appController.logController.logger.Debug("gGain: " + gGain);
          App.appController.logController.logger.Debug("bGain: " + bGain);
          double maxCandela = 0.0;
          if (calcMaxCandelaOfCurrentGain(
            monitor.color.rMeasuredCandela, monitor.color.gMeasuredCandela, monitor.color.bMeasuredCandela,
            rGain, gGain, bGain,
            monitor.color.maxGain,
            ref maxCandela
          )) {
            monitor.color.maxCandela = maxCandela;
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Scales each channel's candela measured at maximum gain by (gain / maxGain)^2.2 and sums the
    /// three. Example: measured 100 cd per channel, maxGain 255 and gains 255, 255, 128 give 100,
    /// 100 and about 22.0, so about 222 cd in total.
    /// </summary>
    private bool calcMaxCandelaOfCurrentGain(
      double rMeasuredCandela, double gMeasuredCandela, double bMeasuredCandela,
      uint rGain, uint gGain, uint bGain,
      uint maxGain,
      ref double maxCandela
    ) {
      App.appController.logController.logger.Debug("calcMaxCandelaOfCurrentGain: " + rMeasuredCandela + ", " + gMeasuredCandela + ", " + bMeasuredCandela + ", " + rGain + ", " + gGain + ", " + bGain + ", " + maxGain);
      // Guards the divisions by maxGain below.
      if (maxGain == 0) {
        return false;
      }
      var effectiveCandela = Math.Pow(1.0 * rGain / maxGain, 2.2);
      var tempR = rMeasuredCandela * effectiveCandela;
      effectiveCandela = Math.Pow(1.0 * gGain / maxGain, 2.2);
      var tempG = gMeasuredCandela * effectiveCandela;
      effectiveCandela = Math.Pow(1.0 * bGain / maxGain, 2.2);
      var tempB = bMeasuredCandela * effectiveCandela;
      App.appController.logController.logger.Debug("tempR: " + tempR);
      App.appController.logController.logger.Debug("tempG: " + tempG);
      App.appController.logController.logger.Debug("tempB: " + tempB);
      maxCandela = tempR + tempG + tempB;
      // A zero total is rejected because the slave brightness calculation later divides by
      // maxCandela.
      if (maxCandela == 0) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Converts the master's brightness level into candela using the master's measure type. The ref
    /// output is left unchanged whenever the method returns false: on a zero maximum, a measure
    /// type other than Linear and GammaCurve, or a missing gamma table entry.
    /// </summary>
    private bool calcMasterCandela(Monitor masterMonitor, uint masterBrightness, uint masterMaxBrightness, double masterMaxCandela, ref double masterCandela) {
      App.appController.logController.logger.Debug("calcMasterCandela: " + masterBrightness + ", " + masterMaxBrightness + ", " + masterMaxCandela);
      if (masterMaxBrightness == 0) {
        return false;
      }
      if (masterMaxCandela == 0) {
        return false;
      }
      switch (masterMonitor.monitorCapability.measureType) {
      case MonitorCapability.MeasureType.Linear:
        App.appController.logController.logger.Debug("Linear");
        // Scales linearly with the level: a maxCandela of 300 at level 50 of 100 gives 150 cd.
        masterCandela = (masterMaxCandela * masterBrightness) / masterMaxBrightness;
        return true;
      case MonitorCapability.MeasureType.GammaCurve:
        App.appController.logController.logger.Debug("GammaCurve");
        var usbPowerDeliveryStr = string.Empty;
        // Selects which gamma table to use. PullDown and any unlisted delivery type fall back to
        // the "normal" table.
        switch(masterMonitor.usbPowerDelivery) {
        case MonitorCapability.USBPowerDeliveryType.Normal:
        case MonitorCapability.USBPowerDeliveryType.PullDown: // PullDown は Normal として扱う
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
        // Requires an exact entry for the current level in the selected table; the table factor
        // times maxCandela gives the candela, with no interpolation between levels.
        if (masterMonitor.monitorCapability.fGammaXs.ContainsKey(usbPowerDeliveryStr) && masterMonitor.monitorCapability.fGammaXs[usbPowerDeliveryStr].ContainsKey(masterBrightness)) {
          App.appController.logController.logger.Debug("fGammaXs[" + masterBrightness + "+]: " + masterMonitor.monitorCapability.fGammaXs[usbPowerDeliveryStr][masterBrightness]);
          masterCandela = masterMaxCandela * masterMonitor.monitorCapability.fGammaXs[usbPowerDeliveryStr][masterBrightness];
          return true;
        }
        break;
      }
      return false;
    }

    /// <summary>
    /// Inverts the master conversion for one slave: it maps the master's candela to the slave level
    /// that produces about the same luminance. Returns false, leaving slaveBrightness unchanged,
    /// when the slave's maxCandela is zero or no table or model applies.
    /// </summary>
    private bool calcSlaveBrightness(double masterCandela, Monitor monitor, uint slaveMaxBrightness, double slaveMaxCandela, ref uint slaveBrightness) {
      App.appController.logController.logger.Debug("calcSlaveBrightness: " + masterCandela + ", " + slaveMaxBrightness + ", " + slaveMaxCandela);
      if (slaveMaxCandela == 0) {
        return false;
      }
      switch (monitor.monitorCapability.measureType) {
      case MonitorCapability.MeasureType.Linear:
        App.appController.logController.logger.Debug("Linear");
        // Example: 150 cd on a slave with maximum 200 cd and maximum level 100 gives Round(75) =
        // 75. A master at 250 cd would give 125, which is clamped to 100.
        slaveBrightness = (uint)Math.Round((slaveMaxBrightness * masterCandela) / slaveMaxCandela);
        if (slaveBrightness > slaveMaxBrightness) {
          App.appController.logController.logger.Debug("slaveBrightness: " + slaveBrightness);
          slaveBrightness = slaveMaxBrightness;
        }
        return true;
      case MonitorCapability.MeasureType.GammaCurve:
        App.appController.logController.logger.Debug("GammaCurve");
        var usbPowerDeliveryStr = string.Empty;
        switch(monitor.usbPowerDelivery) {
        case MonitorCapability.USBPowerDeliveryType.Normal:
        case MonitorCapability.USBPowerDeliveryType.PullDown: // PullDown は Normal として扱う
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
        if (monitor.monitorCapability.fGammaXs.ContainsKey(usbPowerDeliveryStr)) {
          // Passes the luminance ratio to getNearIndex, which returns the table key whose factor
          // is closest. Ratios above 1.0 give the highest key, so no separate clamp is needed.
          slaveBrightness = getNearIndex(masterCandela / slaveMaxCandela, monitor.monitorCapability.fGammaXs[usbPowerDeliveryStr]);
          return true;
        }
        break;
      }
      return false;
    }

    /// <summary>
    /// Writes the computed level only when the slave's current brightness is readable and differs
    /// from it, which avoids redundant writes. Returns true only when a write was made and reported
    /// success.
    /// </summary>
    private bool setSlaveBrightness(Monitor masterMonitor, double masterCandela, Monitor slaveMonitor) {
      uint slaveBrightness = 0;
      if (calcSlaveBrightness(masterCandela, slaveMonitor, slaveMonitor.color.maxBrightness, slaveMonitor.color.maxCandela, ref slaveBrightness)) {
        App.appController.logController.logger.Debug("slave brightness: " + slaveBrightness);
        var currentBrightness = App.appController.monitorController.getBrightness(slaveMonitor.serial, slaveMonitor.product);
        if (currentBrightness != null) {
          if ((currentBrightness != slaveBrightness) && App.appController.monitorController.setBrightness(slaveMonitor.serial, slaveMonitor.product, slaveBrightness)) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Tick count of the last auto EcoView sync check; init resets it to 0.
    /// </summary>
    private long _previousAutoEcoViewDateTime;
  }
}
