using System.Reactive.Disposables;
using System.Reactive.Linq;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AutoColorMode.Setting;
using ScreenInStyle.Common;
using ScreenInStyle.MonitorManagement;
using ZenlaLio.Core;
using static ZenlaLio.Emc;
using NLog;

namespace ScreenInStyle.AutoColorMode
{
    /// <summary>
    /// Applies a colour mode to every monitor when the front app changes, but only while the
    /// feature's Enabled setting is on.
    /// </summary>
    public class AutoColorModeService : IScreenInStyleFunctionService
    {
        public AutoColorModeService(
            IMonitorService monitor_service,
            IAppSettingsService app_settings_service,
            IAppMonitor app_monitor,
            ISuppressChecker suppress_checker)
        {
            monitor_service_ = monitor_service;
            app_settings_service_ = app_settings_service;
            app_monitor_ = app_monitor;
            suppress_checker_ = suppress_checker;
        }

        public void Start()
        {
            AutoColorModeSettings settings = app_settings_service_.Settings.AutoColorMode;

            // This subscription lasts until Stop, whatever the value of Enabled, so switching the
            // feature back on can re-initialise it.
            Observable.FromEventPattern(
                 h => settings.SettingChanged += h,
                 h => settings.SettingChanged -= h).
                 Subscribe(_ => OnSettingChanged()).
                 AddTo(disposables_);

            if (settings.Enabled)
                Init();
        }
        public void Stop()
        {
            Terminate();

            disposables_.Clear();
        }


        /// <summary>
        /// Repeated setting changes cannot create a second activation subscription, because the
        /// flag is checked and set under the lock.
        /// </summary>
        private void Init()
        {
            lock (initialize_lock_object_)
            {
                if (initialized_) return;

                initialized_ = true;

                // Only the last activation in a 500 ms quiet period is handled. For example,
                // passing through three apps 0.3 s apart applies the last app's mode once. The
                // handler then runs on the throttle's scheduler thread.
                activate_event_ = Observable.FromEventPattern<RunningApp>(
                    h => app_monitor_.ActiveAppChanged += h,
                    h => app_monitor_.ActiveAppChanged -= h).
                    Do(x => logger_.Debug("Activated: " + x.EventArgs.Identifier)).
                    Throttle(TimeSpan.FromMilliseconds(500)).
                    Subscribe(app => OnActiveAppChanged(app.EventArgs));
            }
        }

        private void Terminate()
        {
            lock (initialize_lock_object_)
            {
                if (!initialized_) return;

                // Disposing detaches the handler, which unhooks the platform notification if it
                // was the last one.
                activate_event_?.Dispose();

                initialized_ = false;
            }
        }

        private void OnSettingChanged()
        {
            logger_.Info("Setting changed.");

            if (app_settings_service_.Settings.AutoColorMode.Enabled)
                Init();
            else
                Terminate();
        }

        private void OnActiveAppChanged(RunningApp app)
        {
            if (suppress_checker_.Suppressed) return;

            logger_.Debug("Application activated: " + app.Identifier);

            AutoColorModeSettings settings = app_settings_service_.Settings.AutoColorMode;

            // The first registered entry with the same identifier wins. A registered mode takes
            // precedence over the default, and the default counts only when
            // DefaultColorModeEnabled is set. If neither applies, the monitors are left unchanged.
            FineContrast? mode =
                settings.RegisteredApps.FirstOrDefault(x => x.App.Identifier == app.Identifier)?.
                ColorMode;

            FineContrast? default_mode =
                !settings.DefaultColorModeEnabled ? null : settings.DefaultColorMode;


            FineContrast? target = mode ?? default_mode;
            if (target != null)
            {
                logger_.Info($"App: {app.DisplayName}, Mode: {target.Value}");
                ApplyColorModeForAllMonitors(target.Value);
            }
        }

        private void ApplyColorModeForAllMonitors(FineContrast color_mode)
        {
            monitor_service_.ScheduleTask(monitors =>
            {
                // Consider the case that the app suppression is activated
                // while the function is performing.
                if (suppress_checker_.Suppressed) return;

                // A monitor that fails is logged and does not stop the others.
                Parallel.ForEach(monitors, m =>
                {
                    try
                    {
                        m.FineContrast = color_mode;
                    }   
                    catch
                    {
                        logger_.Error("Failed to change color mode. " + 
                            $"Monitor: {m.Product} ({m.Serial}) Mode: {color_mode}");
                    }
                });

                // Runs after every monitor has been written. It passes these monitors' Colors
                // state to the monitor service to be ignored by its observers.
                monitor_service_.IgnoreObserverStateChanges(monitors, ObserveStateSet.Colors);
            });
        }


        private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

        private readonly CompositeDisposable disposables_ = new();

        private readonly object initialize_lock_object_ = new();
        private bool initialized_ = false;
        private IDisposable? activate_event_ = null;

        private readonly IMonitorService monitor_service_;
        private readonly IAppSettingsService app_settings_service_;
        private readonly IAppMonitor app_monitor_;
        private readonly ISuppressChecker suppress_checker_;
    }
}
