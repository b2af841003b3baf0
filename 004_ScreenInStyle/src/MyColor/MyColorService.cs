/*
 * Connects MyColor to the app. Start subscribes to MyColor setting changes and, when MyColor is
 * enabled with auto-apply, to monitor list changes and power-on events; each of these calls
 * ApplySettings(true). ApplySettings reads the current configuration and the matching capability
 * entry, then queues a task on the monitor service. That task runs MyColorRunner over the monitors
 * it receives, raises Running and Idle around the run, and shows notifications for key-locked and
 * DICOM-unsupported monitors. Setting changes tear down and rebuild the subscriptions under a
 * lock.
 */
using NLog;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;
using ScreenInStyle.MonitorManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using ScreenInStyle.Notification;
using ILogger = NLog.ILogger;

namespace ScreenInStyle.MyColor
{
    class MyColorService : IScreenInStyleFunctionService
    {
        static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read and written only inside initialize_locker_, which makes repeated Initialize or
        /// Uninitialize calls no-ops.
        /// </summary>
        private bool initialized_;
        public event EventHandler<RunningState>? RunningStateChanged;
        private readonly object initialize_locker_ = new();
        /// <summary>
        /// Holds the monitor subscriptions; Clear disposes them but leaves the container usable for
        /// the next Initialize.
        /// </summary>
        private readonly CompositeDisposable disposables_ = new();

        private readonly IMonitorService monitor_service_;
        private readonly ISuppressChecker suppress_checker_;
        private readonly IMonitorCapabilityService monitor_capability_;
        private readonly IAppSettingsService settings_service_;
        private readonly ILocalNotificationService notification_service_;
        /// <summary>
        /// Kept apart from disposables_ because it lives from Start to Stop and survives the
        /// teardown in OnSettingsChanged.
        /// </summary>
        private IDisposable? setting_observer_;

        public MyColorService(IMonitorService monitor_service, ISuppressChecker suppress_checker, IMonitorCapabilityService monitor_capability, IAppSettingsService settings_service, ILocalNotificationService notification_service)
        {
            this.monitor_service_ = monitor_service;
            this.suppress_checker_ = suppress_checker;
            this.monitor_capability_ = monitor_capability;
            this.settings_service_ = settings_service;
            this.notification_service_ = notification_service;
        }

        public void Start()
        {
            setting_observer_ = settings_service_.Settings.MyColor.SettingChangedAsObservable().Subscribe(_ => OnSettingsChanged());
            Initialize();
        }

        public void Stop()
        {
            setting_observer_?.Dispose();
            Uninitialize();
        }

        public void ApplySettings(bool automatic_execution)
        {
            // When MyColor is disabled, the method returns before anything is queued, so no
            // Running or Idle events are raised.
            if (!settings_service_.Settings.MyColor.Enabled) return;

            var configuration = settings_service_.Settings.MyColor.Configuration;
            if (configuration == null)
            {
                logger_.Error("Failed to apply MyColor setting because no setting data exists.");
                return;
            }

            // Null when no capability entry matches the configured product; the runner then takes
            // its candela targets from TargetCandela in the configuration.
            var master_monitor_capability = monitor_capability_.MonitorCapabilities
                .FirstOrDefault(x => x.Product == configuration.Product);

            // configuration and capability are captured now, while the suppression check runs only
            // when the scheduled task executes.
            monitor_service_.ScheduleTask(monitors =>
            {
                if (suppress_checker_.Suppressed)
                {
                    logger_.Info("Canceled MyColor action (suppressed)");
                    return;
                }

                try
                {
                    RunningStateChanged?.Invoke(this, RunningState.Running);
                    var results = MyColorRunner.Run(configuration, monitors, master_monitor_capability, automatic_execution);
                    ShowErrorNotification(results);
                }
                catch (Exception e)
                {
                    logger_.Error(e, "An error occurred.");
                }
                finally
                {
                    // Idle is raised in finally, so it follows Running even when the run throws.
                    RunningStateChanged?.Invoke(this, RunningState.Idle);
                }

                // Runs after the run and its error handling, but is skipped when the task returned
                // early because it was suppressed.
                monitor_service_.IgnoreObserverStateChanges(monitors, ObserveStateSet.Colors);
            });
        }

        private void Initialize()
        {
            lock (initialize_locker_)
            {
                if (initialized_)
                {
                    return;
                }

                // Enabled alone subscribes to nothing; both flags are needed for automatic
                // applies, yet initialized_ is set either way.
                if (settings_service_.Settings.MyColor.Enabled && settings_service_.Settings.MyColor.AutoApply)
                {
                    monitor_service_.MonitorsChangedAsObservable()
                        .Subscribe(_ => OnMonitorsChanged())
                        .AddTo(disposables_);

                    monitor_service_.MonitorStateChangedAsObservable()
                        .Subscribe(changes => OnMonitorStateChanged(changes))
                        .AddTo(disposables_);
                }

                initialized_ = true;
                logger_.Info("Initialized.");
            }
        }

        private void Uninitialize()
        {
            lock (initialize_locker_)
            {
                if (!initialized_)
                {
                    return;
                }

                disposables_.Clear();

                initialized_ = false;
                logger_.Info("Uninitialized.");
            }
        }

        private void OnSettingsChanged()
        {
            logger_.Info("Setting changed.");
            // Subscriptions are always dropped first so that a changed Enabled or AutoApply flag
            // takes effect; they are rebuilt only while MyColor is enabled.
            Uninitialize();

            if (settings_service_.Settings.MyColor.Enabled)
            {
                Initialize();

                if (settings_service_.Settings.MyColor.AutoApply)
                {
                    this.ApplySettings(true);
                }
            }
        }

        private void OnMonitorStateChanged(IEnumerable<ChangedState> changes)
        {
            // Only a Power change whose new value is On triggers an apply; other state changes are
            // ignored.
            if (changes.Any(x => x.State == ObserveStates.Power && (Condition)x.NewValue == Condition.On))
            {
                logger_.Info("Monitor state changed.");
                ApplySettings(true);
            }
        }

        private void OnMonitorsChanged()
        {
            logger_.Info("Monitors changed.");
            ApplySettings(true);
        }

        private void ShowErrorNotification(IEnumerable<(IMonitor, ApplyResult)> results)
        {
            // Both filters are lazy over results, which the runner has already materialized as a
            // list.
            IEnumerable<(IMonitor, ApplyResult)> key_lock = results.Where(x => x.Item2 == ApplyResult.KeyLocked);
            IEnumerable<(IMonitor, ApplyResult)> dicom = results.Where(x => x.Item2 == ApplyResult.NotSupportedDICOM);

            if (key_lock.Any())
            {
                var names = string.Join(Environment.NewLine, key_lock.Select(x => x.Item1.DisplayProduct + " (" + x.Item1.Serial + ")"));
                // The notification id includes the current time, so runs at different times get
                // different ids.
                notification_service_.ShowNotification(new NotificationData(ScreenInStyleCommon.Resources.Strings.AppStrings.myColorSettingNotificationTitle, ScreenInStyleCommon.Resources.Strings.AppStrings.myColorSettingNotificationKeyLock + Environment.NewLine + names, $"mycolor_keylocked_monitors_{DateTime.Now}"));
            }

            if (dicom.Any())
            {
                var names = string.Join(Environment.NewLine, dicom.Select(x => x.Item1.DisplayProduct + " (" + x.Item1.Serial + ")"));
                notification_service_.ShowNotification(new NotificationData(ScreenInStyleCommon.Resources.Strings.AppStrings.myColorSettingNotificationTitle, ScreenInStyleCommon.Resources.Strings.AppStrings.myColorSettingNotificationDICOM + Environment.NewLine + names, $"mycolor_dicom_monitors_{DateTime.Now}"));
            }
        }
    }
}
