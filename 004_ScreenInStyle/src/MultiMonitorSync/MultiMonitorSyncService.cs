/*
 * Keeps the picture settings of several monitors in step with one source monitor. Start subscribes
 * to the sync settings and calls Setup. When sync is enabled, Setup queues monitor state changes
 * and runs SyncMonitors inside the monitor service's ScheduleTask every two seconds. Each run
 * drains the queue and uses the monitor of the last kept change as the source. It converts that
 * monitor's brightness to candela and writes mode, brightness, contrast, temperature and gamma to
 * the others. With AutoEcoView sync on, it also matches non-AEV monitors to the single AEV
 * monitor's luminance. Afterwards it tells the monitor service to ignore observer state changes on
 * the monitors it wrote.
 */
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenlaLio;
using static ZenlaLio.Emc;
using NLog;
using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using ScreenInStyle.Common.Logging;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MultiMonitorSync.Setting;
using ScreenInStyle.MyColor;

namespace ScreenInStyle.MultiMonitorSync;

internal class MultiMonitorSyncService : IScreenInStyleFunctionService {
  private static readonly NLog.ILogger logger_ = LogManager.GetCurrentClassLogger();

  /// <summary>
  /// Kept apart from disposables_ because Setup clears disposables_ on every settings change, while
  /// this subscription must outlive those rebuilds; Stop disposes both.
  /// </summary>
  private IDisposable? setting_observer_;

  private readonly IMonitorService monitor_service_;
  private readonly IAppSettingsService settings_service_;
  private readonly ISuppressChecker suppress_checker_;
  private readonly IScheduler scheduler_;

  private readonly CompositeDisposable disposables_ = new();
  /// <summary>
  /// OnMonitorStateChanged fills this queue and SyncMonitors drains it, and the concurrent queue
  /// lets enqueue and dequeue happen from separate callbacks without a lock.
  /// </summary>
  private readonly ConcurrentQueue<ChangedState> changed_state_queue_ = new();

  public MultiMonitorSyncService(
      IMonitorService monitor_service,
      IAppSettingsService settings_service,
      ISuppressChecker suppress_checker,
      IScheduler scheduler) {
    monitor_service_ = monitor_service;
    settings_service_ = settings_service;
    suppress_checker_ = suppress_checker;
    scheduler_ = scheduler;
  }

  public void Start() {
    setting_observer_ = settings_service_.Settings.MultiMonitorSync
        .SettingChangedAsObservable()
        .Subscribe(_ => OnSettingsChanged());

    Setup();
  }

  public void Stop() {
    setting_observer_?.Dispose();
    disposables_.Clear();
  }

  private void Setup() {
    // Clear disposes the previous timer and state subscription but keeps the composite reusable,
    // so a settings change never leaves two timers running.
    disposables_.Clear();

    if (settings_service_.Settings.MultiMonitorSync.IsSyncEnabled) {
      monitor_service_
          .MonitorStateChangedAsObservable()
          .Subscribe(OnMonitorStateChanged)
          .AddTo(disposables_);

      Observable.Interval(TimeSpan.FromSeconds(2), scheduler_)
          .Subscribe(_ => SyncMonitors())
          .AddTo(disposables_);
    }
  }

  private void SyncMonitors() {
    monitor_service_.ScheduleTask(monitors => {
      // Returning before the dequeue loop leaves queued changes in place, so they are handled on a
      // later tick once suppression ends.
      if (suppress_checker_.Suppressed) {
        return;
      }

      try {
        var changes = new List<ChangedState>();
        // With SyncAutoEcoView on, every brightness change is dropped because
        // SyncAevBrightnessImpl handles brightness. With it off, only brightness changes from a
        // monitor whose AutoEcoView is On are dropped. A change whose monitor is no longer listed
        // gives null, so it is kept.
        while (changed_state_queue_.TryDequeue(out var state)) {
          if (settings_service_.Settings.MultiMonitorSync.SyncAutoEcoView) {
            if (state.State == ObserveStates.Brightness) { continue; }
          }

          var monitor = monitors.FirstOrDefault(x => state.Monitor.IsSameMonitor(x));
          if (!settings_service_.Settings.MultiMonitorSync.SyncAutoEcoView && monitor?.AutoEcoView == Condition.On) {
            if (state.State == ObserveStates.Brightness) { continue; }
          }

          changes.Add(state);
        }

        if (changes.Count != 0) {
          // Only the monitor of the last kept change is the source, and changes from other
          // monitors in the same pass are discarded. For example, queued A.Brightness, B.Contrast,
          // A.Gamma gives source A with states Brightness and Gamma.
          var primary_monitor = changes.Last().Monitor;
          var changed_states = changes
              .Where(x => x.Monitor == primary_monitor)
              .Select(x => x.State)
              .Distinct()
              .ToList();
          SyncMonitorsImpl(primary_monitor, changed_states, monitors); // メインディスプレイは別で処理
        }

        // Runs on every tick, even when the queue was empty.
        if (settings_service_.Settings.MultiMonitorSync.SyncAutoEcoView) {
          SyncAevBrightnessImpl(monitors);
        }
      } catch (EmcException ex) {
        logger_.Error(ex, "Failed to sync monitors (command failed)");
      } catch (Exception ex) {
        logger_.Error(ex, "Failed to sync monitors.");
      }
    });
  }

  private void SyncMonitorsImpl(
      IMonitor primary_monitor,
      List<ObserveStates> changed_states,
      IEnumerable<IEvsatorMonitor> monitors) {
    // 制御できないモニターを除外
    var target_monitors = ExcludeInvalidFactoryDataMonitor(monitors)
        .ToLookup(x => x.IsSameMonitor(primary_monitor));
    // Monitors with invalid factory luminance are removed before the split, so a source with
    // invalid data is reported as not found.
    var primary = target_monitors[true].FirstOrDefault();
    var targets = target_monitors[false].ToList();

    // 同期元のモニターを取得
    if (primary == null) {
      logger_.Error("Primary monitor not found.");
      return;
    }

    // 同期先のモニターがない場合は終了
    if (targets.Count == 0) {
      logger_.Info("No target monitors found.");
      return;
    }

    // 反映する値を取得
    var mode = primary.FineContrast;
    var brightness = primary.Brightness;
    // The source brightness is turned into candela so each target gets the same luminance for its
    // own panel rather than the same raw value; a null result aborts the whole sync.
    var primary_candela = BrightnessAdjuster.CalcMonitorCandela(brightness, primary);
    if (primary_candela == null) {
      logger_.Error("Failed to calculate candela from brightness: {0} ({1} ({2}))",
          brightness, primary.Product, primary.Serial);
      return;
    }

    // contrast
    double contrast = primary.ContrastPercentage;
    // clampがうまく動作しない場合があるので、decimalで切り捨てする
    contrast = (double)Math.Floor((decimal)(contrast * 100)) / 100;

    var temp = primary.ColorTemperature;
    var gamma = primary.Gamma;
    logger_.Info(
        $"Target values: Mode={mode}, Brightness={brightness} ({primary_candela:0.00} cd/m2), " +
        $"Contrast={contrast}, Temp={temp}, Gamma={gamma}, ({primary.Product} ({primary.Serial}))");

    // 同期先のモニターに反映
    targets.AsParallel().ForAll(monitor => {
      try {
        ApplyToMonitor(monitor, mode, primary_candela.Value, contrast, temp, gamma);
      } catch (Exception ex) {
        logger_.Error(ex, "Failed to apply settings to monitor: {0} ({1})", monitor.Product, monitor.Serial);
      }
    });

    monitor_service_.IgnoreObserverStateChanges(targets, ObserveStateSet.Colors);
  }

  /// <summary>
  /// 調整可能なモニターに対して同期をかける
  /// </summary>
  /// <param name="monitor">同期対象のモニター</param>
  /// <param name="mode">同期後のモード</param>
  /// <param name="target_candela">カンデラ値</param>
  /// <param name="target_contrast_percentage">コントラスト</param>
  /// <param name="temperature">色温度</param>
  /// <param name="gamma">ガンマ</param>
  private void ApplyToMonitor(IEvsatorMonitor monitor,
      FineContrast mode, double target_candela, double target_contrast_percentage, uint temperature, double gamma)
  {
    var monitor_name = $"{monitor.Product} ({monitor.Serial})";

    // monitor は電源とシグナルがONでないと処理できないので先に
    var settings = settings_service_.Settings.MultiMonitorSync;
    var logs = new List<string>();

    // 電源とシグナルがONでないと処理できない
    if (!monitor.IsPowerOnAndSignalNotUnknown) {
      logger_.Warn("Monitor is not powered on or signal is unknown: {0}", monitor_name);
      return;
    }

    // OSD を消す（操作時に勝手に出てくるの）
    monitor.HideOSD();

    // modeとか設定
    if (settings.SyncColorMode && monitor.IsColorModeSupported(mode)) {
      monitor.FineContrast = mode;
      logs.Add($"Mode={mode}");
      Thread.Sleep(500);
    }

    // 輝度目標値に置き換える
    if (settings.SyncBrightness) {
      // 輝度がaaの調整可能範囲にない場合は何かおかしいので処理を中止
      if (target_candela > 0 && monitor.AutoEcoView == Condition.Off) {
        var b = BrightnessAdjuster.CalcMonitorBrightness(target_candela, monitor);
        switch (b) {
          case null: return;
          case 0: return;
        }

        monitor.Brightness = b.Value;
        logs.Add($"Brightness={b}");
      }
    }

    if (settings.SyncContrast) {
      // Scales the source percentage by Item2 of the target's step range and rounds up, e.g. 0.67
      // with 255 gives 170.85, which becomes 171.
      var calced_contrast = (uint)Math.Ceiling(target_contrast_percentage * monitor.ContrastRangeForStep.Item2);
      monitor.Contrast = calced_contrast;
      logs.Add($"Contrast={calced_contrast} ({(double)calced_contrast / monitor.ContrastRangeForStep.Item2:0.00})");
    }

    // apply color temp.
    if (settings.SyncColorTemperature && temperature > 0) {
      monitor.ColorTemperature = temperature;
      logs.Add($"Temp={temperature}");
    }

    // apply gamma
    if (settings.SyncGamma) {
      // Gamma is written when positive, or when it is -1 within 0.01 on an EV4340X; other
      // non-positive values are skipped.
      var sync_gamma = gamma > 0;
      var gamma_disabled = MathEx.AreEqual(gamma, -1.0, 0.01) && monitor.Product == "EV4340X";

      if (sync_gamma || gamma_disabled) {
        monitor.Gamma = gamma;
        logs.Add($"Gamma={gamma}");
      }
    }

    // Saves whenever any sync flag is set, even if every individual write above was skipped.
    if (settings.SyncColorMode || settings.SyncBrightness || settings.SyncContrast || settings.SyncColorTemperature || settings.SyncGamma) {
      monitor.Save(SaveParameter.Monitor);
      logger_.Info($"Synced: {string.Join(", ", logs)} ({monitor.Product} ({monitor.Serial}))");
    }
  }

  /// <summary>
  /// mm sync はメインモニターに合わせる感じなので、AEVだと何も起こらない
  /// AEVの場合はAEVモニターの輝度に合わせて他のモニターを調整する
  /// （AEVモニターの制約があるので、相対比を維持するだけという感じ）
  /// </summary>
  private void SyncAevBrightnessImpl(IEnumerable<IEvsatorMonitor> monitors) {
    // The query is deferred, so Count, First and Except each re-read the live power, signal and
    // AutoEcoView state.
    var aev_monitors = monitors.Where(x => x.IsPowerOnAndSignalNotUnknown && x.AutoEcoView == Condition.On);

    // Exactly one AEV monitor is required. The key is passed to WarnOnce, which writes the warning
    // only when adding the key succeeds.
    if (aev_monitors.Count() != 1) {
      logger_.WarnOnce("AEVMonitroCountError", "AEV enabled monitor is not one ({0})", aev_monitors.Count());
      return;
    }

    // AEVモニターが無いと比較できない
    var aev_monitor = aev_monitors.First();
    if (!aev_monitor.FactoryPanelLuminance.IsValid()) {
      logger_.Error("Primary monitor {0} ({1}), InvalidFactoryPanelLuminance",
          aev_monitor.Product, aev_monitor.Serial);
      return;
    }

    // モニターが未接続だと一部動かないのでチェック
    if (!aev_monitor.IsPowerOnAndSignalNotUnknown) {
      logger_.Info("Monitor is not powered on or signal is unknown: {0} ({1})",
          aev_monitor.Product, aev_monitor.Serial);
      return;
    }

    var aev_brightness = aev_monitor.Brightness;
    var primary_candela = BrightnessAdjuster.CalcMonitorCandela(aev_brightness, aev_monitor);
    if (primary_candela == null) {
      logger_.Error("Failed to calculate candela from brightness: {0} ({1} ({2}))",
          aev_brightness, aev_monitor.Product, aev_monitor.Serial);
      return;
    }

    // Monitors that are off or have an unknown signal are not AEV matches here, so they reach the
    // loop and are skipped there with a once-only warning.
    var not_aev_targets = monitors.Except(aev_monitors).ToLookup(x => x.FactoryPanelLuminance.IsValid());
    var target = not_aev_targets[true].ToList();
    var invalid_target = not_aev_targets[false].ToList();

    if (invalid_target.Count != 0) {
      invalid_target.ForEach(m => logger_.Warn("InvalidFactoryPanelLuminance ({0} ({1}))", m.Product, m.Serial));
    }

    var sync_logs = new ConcurrentBag<string>();
    target.AsParallel().ForAll(monitor => {
      try {
        if (!monitor.IsPowerOnAndSignalNotUnknown) {
          logger_.WarnOnce("MmsUnstable", "Monitor is not powered on or signal is unknown: {0} ({1})",
              monitor.Product, monitor.Serial);
          return;
        }

        // AEVが入るとE-Brightが配位置になる (AEVへの不正値はエラーなので必ず直交抵抗のほうがいい）
        if (monitor.AutoEcoView == Condition.On) {
          return;
        }

        var new_brightness = BrightnessAdjuster.CalcMonitorBrightness(primary_candela.Value, monitor);
        if (new_brightness == null || new_brightness == 0) {
          return;
        }

        // Writes only when brightness is adjustable in the current mode and actually differs, so
        // an unchanged monitor gets no command and no log entry.
        if (monitor.IsColorParamAdjustable(monitor.FineContrast, ColorParams.Brightness)) {
          if (monitor.Brightness != new_brightness.Value) {
            monitor.Brightness = new_brightness.Value;
            sync_logs.Add($"{monitor.Product} ({monitor.Serial})={new_brightness.Value}");
          }
        }
      } catch (Exception ex) {
        logger_.Error(ex, "Failed to apply settings to monitor: {0} ({1})", monitor.Product, monitor.Serial);
      }
    });

    if (!sync_logs.IsEmpty) {
      logger_.Info($"AEV Synced: {aev_monitor.Product} ({aev_monitor.Serial})={aev_brightness} >> {string.Join(", ", sync_logs)}");
    }

    // Brightness changes are ignored on every monitor, including the AEV source.
    monitor_service_.IgnoreObserverStateChanges(monitors, [ObserveStates.Brightness]);
  }

  /// <summary>
  /// Warns for each invalid monitor every time it is called, that is on every tick that has queued
  /// changes.
  /// </summary>
  private IEnumerable<IEvsatorMonitor> ExcludeInvalidFactoryDataMonitor(IEnumerable<IEvsatorMonitor> monitors) {
    var invalid_factory_data_monitors = monitors.Where(x => !x.FactoryPanelLuminance.IsValid()).ToList();
    invalid_factory_data_monitors.ForEach(m => logger_.Warn(m.Product + " (" + m.Serial + "): InvalidFactoryPanelLuminance"));
    return monitors.Except(invalid_factory_data_monitors);
  }

  private void OnSettingsChanged() {
    Setup();
  }

  /// <summary>
  /// Changes are only queued here; nothing is written until the next two-second tick.
  /// </summary>
  private void OnMonitorStateChanged(IEnumerable<ChangedState> changes) {
    changes.ForEach(x => {
      changed_state_queue_.Enqueue(x);
    });
  }
}
