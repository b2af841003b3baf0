/*
 * Backs a power settings page by loading stored power options and the current system timeouts into
 * observable properties, letting the user edit them, and writing them back on Ok. The constructor
 * snaps each system timeout in seconds to an entry of the capability-provided minute lists. Each
 * later property change goes through a generated change hook, which keeps the
 * lock-after-monitor-off option consistent and recomputes the warning flags in UpdateInfoPanels.
 * Turning on power-button or EcoViewSense sync after loading can ask for compatibility-mode
 * confirmation through a dialog and turns the toggle back off if declined. Enter creates the
 * confirmation helper, and Exit reverts it unless Ok or an accepted dialog cleared the revert
 * flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Controllers;
using ScreenInStyle.Power.Setting;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyleCommon.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using ScreenInStyle.Shim;

namespace ScreenInStyle.UI.Contents
{
    public partial class PowerPageViewModel : DisposableObservableObject
    {
        private readonly IMonitorService monitor_service_;
        private readonly IAppSettingsService setting_service_;
        private readonly IAppCapabilityService capability_service_;
        private readonly ISystemPowerService system_power_service_;
        private readonly ISystemSettingService system_setting_service_;
        private readonly INavigationService navigation_;

        /// <summary>
        /// Set by Enter and cleared by an accepted confirmation dialog or by Ok; Exit reverts the
        /// compatibility helper only while this is still true.
        /// </summary>
        private bool need_revert_compat_confirmation;
        /// <summary>
        /// Created lazily by Enter and reused after that. Before Enter it is null, and the
        /// confirmation check then always falls through to the dialog.
        /// </summary>
        private CompatibilityModeConfirmationHelper? compatibility_mode_confirmation_helper_;
        private IDialogManager confirmationPopupManager_;

        /// <summary>
        /// Resolves to true without a dialog only when the helper exists and reports that no
        /// confirmation is needed. A null helper makes the null-conditional yield null, which is
        /// not equal to false, so the dialog is shown.
        /// </summary>
        private async Task<bool> ConfirmUseCompatibilityMode()
        {
            if (compatibility_mode_confirmation_helper_?.IsConfirmationRequired == false)
            {
                return true;
            }
            // Accepting marks the helper as confirmed and clears the revert flag, so a later Exit
            // leaves the compatibility change in place.
            if (await confirmationPopupManager_.ShowDialogAsync())
            {
                compatibility_mode_confirmation_helper_?.Confirmed();
                need_revert_compat_confirmation = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        [ObservableProperty]
        private bool powerButtonSync;
        /// <summary>
        /// The generated setter calls this hook whenever the value changes, including during the
        /// constructor, where isInitializing suppresses the prompt. Only an off-to-on change
        /// prompts. The continuation runs on the captured synchronization context so that the reset
        /// runs where the setter is normally called. Resetting to false re-enters this hook with
        /// oldValue true, so no second prompt appears, and it clears LockAfterMonitorOff if nothing
        /// else still triggers it.
        /// </summary>
        partial void OnPowerButtonSyncChanged(bool oldValue, bool newValue)
        {
            if (!this.isInitializing && !oldValue)
            {
                if (newValue)
                    ConfirmUseCompatibilityMode().ContinueWith(task =>
                    {
                        if (!task.Result)
                        {
                            this.PowerButtonSync = false;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());

            }

            // Turning off a monitor-off trigger may leave the lock option with no trigger, so it
            // is checked again.
            if (!newValue)
            {
                this.UpdateLockAfterMonitorOff();
            }
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private bool monitorOffDesktopShortcut;
        /// <summary>
        /// Switching off this shortcut can leave LockAfterMonitorOff with no trigger, so it gets
        /// the same check as the two sync toggles.
        /// </summary>
        partial void OnMonitorOffDesktopShortcutChanged(bool oldValue, bool newValue)
        {
            if (!newValue)
            {
                this.UpdateLockAfterMonitorOff();
            }
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private bool ecoViewSenseSync;
        /// <summary>
        /// Follows the same prompt-and-revert rule as OnPowerButtonSyncChanged, using the
        /// EcoViewSense toggle.
        /// </summary>
        partial void OnEcoViewSenseSyncChanged(bool oldValue, bool newValue)
        {
            if (!this.isInitializing && !oldValue)
            {
                if (newValue)
                    ConfirmUseCompatibilityMode().ContinueWith(task =>
                    {
                        if (!task.Result)
                        {
                            this.EcoViewSenseSync = false;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());

            }

            if (!newValue)
            {
                this.UpdateLockAfterMonitorOff();
            }
            this.UpdateInfoPanels();
        }

        /// <summary>
        /// Filled once in the constructor. UpdateInfoPanels reports EcoViewSenseMonitorNotFound
        /// when this list is empty while sync is on.
        /// </summary>
        [ObservableProperty]
        private List<MonitorItem> ecoViewSenseMonitors = new List<MonitorItem>();

        [ObservableProperty]
        private MonitorItem sensorMonitor;
        /// <summary>
        /// A new sensor choice re-runs the warning-flag calculation.
        /// </summary>
        partial void OnSensorMonitorChanged(MonitorItem value)
        {
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private bool lockAfterMonitorOff;
        partial void OnLockAfterMonitorOffChanged(bool value)
        {
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private List<TimeOption> powerOffMinutesCandidates = new List<TimeOption>();

        /// <summary>
        /// TimeOption.Empty means no candidate was chosen. UpdateInfoPanels and Ok skip all timer
        /// logic while any of the three timer properties is still Empty.
        /// </summary>
        [ObservableProperty]
        private TimeOption powerOffMinutes = TimeOption.Empty;
        partial void OnPowerOffMinutesChanged(TimeOption value)
        {
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private List<TimeOption> lockPcMinutesCandidates = new List<TimeOption>();

        [ObservableProperty]
        private TimeOption lockPcMinutes = TimeOption.Empty;
        partial void OnLockPcMinutesChanged(TimeOption value)
        {
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private List<TimeOption> sleepPcMinutesCandidates = new List<TimeOption>();

        [ObservableProperty]
        private TimeOption sleepPcMinutes = TimeOption.Empty;
        partial void OnSleepPcMinutesChanged(TimeOption value)
        {
            this.UpdateInfoPanels();
        }

        [ObservableProperty]
        private bool isHibernationSleep;

        [ObservableProperty]
        private bool usbNotConnected;

        [ObservableProperty]
        private bool ecoViewSenseMonitorNotFound;

        [ObservableProperty]
        private bool screenSaverPassword;

        /// <summary>
        /// Lock-after-monitor-off is only kept while at least one of the desktop shortcut,
        /// EcoViewSense sync or power-button sync is on. This method can clear it but never sets
        /// it.
        /// </summary>
        private void UpdateLockAfterMonitorOff()
        {
            if (this.LockAfterMonitorOff && !this.MonitorOffDesktopShortcut && !this.EcoViewSenseSync && !this.PowerButtonSync)
            {
                this.LockAfterMonitorOff = false;
            }
        }

        /// <summary>
        /// Recomputes the three warning flags from the monitor service, the current selections and
        /// the system settings. UsbNotConnected is true when no controllable monitor is found.
        /// EcoViewSenseMonitorNotFound is true only when a controllable monitor exists, sync is on
        /// and the EcoViewSense list is empty.
        /// </summary>
        private void UpdateInfoPanels()
        {
            int controllable_monitor_count = this.monitor_service_.SupportedControllableMonitors.Count();

            this.UsbNotConnected = (controllable_monitor_count == 0);

            if (controllable_monitor_count >= 1 && this.EcoViewSenseSync)
            {
                if (this.EcoViewSenseMonitors.Count == 0)
                {
                    this.EcoViewSenseMonitorNotFound = true;
                }
                else
                {
                    this.EcoViewSenseMonitorNotFound = false;
                }
            }
            else
            {
                this.EcoViewSenseMonitorNotFound = false;
            }

            // Reset on every call, so the flag ends up true only when one of the branches below
            // sets it again.
            this.ScreenSaverPassword = false;

            if (this.PowerOffMinutes != TimeOption.Empty && this.LockPcMinutes != TimeOption.Empty && this.SleepPcMinutes != TimeOption.Empty)
            {
                // Worked example: lock at 0 minutes gives 0 seconds and sleep at 15 minutes gives
                // 900 seconds. Without hibernation and with a sleep password set, the flag becomes
                // true. With hibernation on, a sleep password alone sets it, whatever the timers
                // are, as long as all three selections are non-Empty.
                uint lock_seconds = this.LockPcMinutes.Minutes * 60;
                uint sleep_seconds = this.SleepPcMinutes.Minutes * 60;
                if (system_setting_service_.Pc.hibernationSleep == false && lock_seconds == 0 && sleep_seconds > 0 && system_setting_service_.Pc.sleepPassword == true)
                {
                    this.ScreenSaverPassword = true;
                }
                else if (system_setting_service_.Pc.hibernationSleep == true && system_setting_service_.Pc.sleepPassword == true)
                {
                    this.ScreenSaverPassword = true;
                }
            }
        }

        /// <summary>
        /// Stays true for the whole constructor so that loading stored values never opens the
        /// confirmation dialog.
        /// </summary>
        private bool isInitializing = true;

        public PowerPageViewModel(
            IMonitorService monitor_service,
            IAppSettingsService setting_service,
            IAppCapabilityService capability_service,
            ISystemPowerService system_power_service,
            ISystemSettingService system_setting_service,
            INavigationService navigation,
            IDialogManager confirmationPopupManager)
        {
            this.monitor_service_ = monitor_service;
            this.setting_service_ = setting_service;
            this.capability_service_ = capability_service;
            this.system_power_service_ = system_power_service;
            this.system_setting_service_ = system_setting_service;
            this.navigation_ = navigation;
            this.confirmationPopupManager_ = confirmationPopupManager;

            // The assignments below fire the change hooks. Those hooks call UpdateInfoPanels while
            // the lists and timers still hold their defaults, which is why the constructor
            // recomputes the flags once more at its end.
            PowerSettings power_setting = setting_service_.Settings.Power;

            this.PowerButtonSync = power_setting.PowerButtonSync;
            this.MonitorOffDesktopShortcut = power_setting.MonitorOffDesktopShortcut;
            this.EcoViewSenseSync = power_setting.EcoViewSenseSync;
            this.LockAfterMonitorOff = power_setting.LockAfterMonitorOff;
            this.IsHibernationSleep = system_setting_service_.Pc.hibernationSleep;

            // Each candidate entry becomes a TimeOption built from its key and value. The keys are
            // minutes, and the selection code below matches them against the Minutes property.
            this.PowerOffMinutesCandidates = capability_service_.PowerCapability.PowerOffMinutesCandidates.Select(kv => new TimeOption(kv.Key, kv.Value)).ToList();
            this.LockPcMinutesCandidates = capability_service_.PowerCapability.LockPcMinutesCandidates.Select(kv => new TimeOption(kv.Key, kv.Value)).ToList();
            this.SleepPcMinutesCandidates = capability_service_.PowerCapability.SleepPcMinutesCandidates.Select(kv => new TimeOption(kv.Key, kv.Value)).ToList();

            // Sorting by the Product and Serial string joined together gives a stable order, so
            // "first" below always means the same monitor for the same set of monitors.
            this.EcoViewSenseMonitors = monitor_service_.SupportedEcoViewSenseMonitors
                .OrderBy(x => x.Product + x.Serial)
                .Select(x => new MonitorItem(x))
                .ToList();

            // If exactly one monitor reports EcoViewSense on, the entry with the same Product and
            // Serial is selected. Any other count, or no match, falls back to the first sorted
            // entry. With no supported monitors the sensor is null.
            if (this.EcoViewSenseMonitors.Count > 0)
            {
                if (monitor_service_.EcoViewSenseOnMonitorCount == 1)
                {
                    var eco_monitor = monitor_service_.EcoViewSenseOnMonitor;
                    if (eco_monitor != null)
                    {
                        var target_monitor = this.EcoViewSenseMonitors.FirstOrDefault(mi =>
                                mi.Monitor.Product == eco_monitor.Product &&
                                mi.Monitor.Serial == eco_monitor.Serial)
                            ?? this.EcoViewSenseMonitors.FirstOrDefault();
                        this.SensorMonitor = target_monitor ?? this.EcoViewSenseMonitors.FirstOrDefault();

                    }
                    else
                    {
                        this.SensorMonitor = this.EcoViewSenseMonitors.FirstOrDefault();
                    }
                }
                else
                {
                    this.SensorMonitor = this.EcoViewSenseMonitors.FirstOrDefault();
                }
            }
            else
            {
                this.SensorMonitor = null;
            }

            // Runs before the system timeouts in Pc are read below.
            system_power_service_.UpdatePowerSettings();

            // Snapping rule: seconds are integer-divided into minutes, so 90 s gives 1 minute. An
            // exact key is used as is. A value above the largest key takes the last candidate in
            // the list, and any other value goes through PowerController.getNearValue. With no
            // candidates, PowerOffMinutes stays Empty.
            var power_off_candidate_list = capability_service_.PowerCapability.PowerOffMinutesCandidates.Keys.ToList();
            if (power_off_candidate_list.Count > 0)
            {
                uint power_off_seconds = system_setting_service_.Pc.powerOffSeconds;
                uint power_off_minutes = power_off_seconds / 60;
                if (power_off_candidate_list.IndexOf(power_off_minutes) >= 0)
                {
                    this.PowerOffMinutes = this.PowerOffMinutesCandidates.FirstOrDefault(x => x.Minutes == power_off_minutes) ?? TimeOption.Empty;
                }
                else
                {
                    if (power_off_minutes > power_off_candidate_list.Max())
                    {
                        this.PowerOffMinutes = this.PowerOffMinutesCandidates.LastOrDefault() ?? TimeOption.Empty;
                    }
                    else
                    {
                        var near_value = PowerController.getNearValue(power_off_minutes, power_off_candidate_list);
                        this.PowerOffMinutes = this.PowerOffMinutesCandidates.FirstOrDefault(x => x.Minutes == near_value) ?? TimeOption.Empty;
                    }
                }
            }

            // Without a screen-saver password, the lock timer is shown as the 0-minute option
            // whatever lockPcSeconds holds.
            if (system_setting_service_.Pc.screenSaverPassword == false)
            {
                this.LockPcMinutes = this.LockPcMinutesCandidates.FirstOrDefault(x => x.Minutes == 0) ?? TimeOption.Empty;
            }
            else
            {
                var lock_pc_candidates = capability_service_.PowerCapability.LockPcMinutesCandidates.Keys.ToList();
                if (lock_pc_candidates.Count > 0)
                {
                    uint lock_pc_seconds = system_setting_service_.Pc.lockPcSeconds;
                    uint lock_pc_minutes = lock_pc_seconds / 60;
                    if (lock_pc_candidates.IndexOf(lock_pc_minutes) >= 0)
                    {
                        this.LockPcMinutes = this.LockPcMinutesCandidates.FirstOrDefault(x => x.Minutes == lock_pc_minutes) ?? TimeOption.Empty;
                    }
                    else
                    {
                        if (lock_pc_minutes > lock_pc_candidates.Max())
                        {
                            this.LockPcMinutes = this.LockPcMinutesCandidates.LastOrDefault();
                        }
                        else
                        {
                            var near_value = PowerController.getNearValue(lock_pc_minutes, lock_pc_candidates);
                            // The nearby value is used only if it is one of the keys. Otherwise
                            // LockPcMinutes stays Empty, which disables the timer logic in
                            // UpdateInfoPanels and Ok.
                            if (lock_pc_candidates.IndexOf(near_value) >= 0)
                            {
                                this.LockPcMinutes = this.LockPcMinutesCandidates.FirstOrDefault(x => x.Minutes == near_value) ?? TimeOption.Empty;
                            }
                        }
                    }
                }
            }

            // The sleep timer uses the same snapping rule as the lock timer.
            var sleep_pc_candidates = capability_service_.PowerCapability.SleepPcMinutesCandidates.Keys.ToList();
            if (sleep_pc_candidates.Count > 0)
            {
                uint sleep_pc_seconds = system_setting_service_.Pc.sleepPcSeconds;
                uint sleep_pc_minutes = sleep_pc_seconds / 60;
                if (sleep_pc_candidates.IndexOf(sleep_pc_minutes) >= 0)
                {
                    this.SleepPcMinutes = this.SleepPcMinutesCandidates.FirstOrDefault(x => x.Minutes == sleep_pc_minutes) ?? TimeOption.Empty;
                }
                else
                {
                    if (sleep_pc_minutes > sleep_pc_candidates.Max())
                    {
                        this.SleepPcMinutes = this.SleepPcMinutesCandidates.LastOrDefault();
                    }
                    else
                    {
                        var near_value = PowerController.getNearValue(sleep_pc_minutes, sleep_pc_candidates);
                        if (sleep_pc_candidates.IndexOf(near_value) >= 0)
                        {
                            this.SleepPcMinutes = this.SleepPcMinutesCandidates.FirstOrDefault(x => x.Minutes == near_value) ?? TimeOption.Empty;
                        }
                    }
                }
            }

            // Recomputes the flags from the final values, then clears isInitializing so that later
            // toggles can prompt, and closes any dialog the manager has open.
            this.UpdateInfoPanels();
            this.isInitializing = false;
            confirmationPopupManager.CloseDialog();
        }

        /// <summary>
        /// Copies the toggles into the stored settings, adds the timers only when all three are
        /// chosen, stores them and raises the change notification, then applies them to the system.
        /// It clears the revert flag before navigating away, so an Exit that runs afterwards keeps
        /// the compatibility change, and finally asks the helper to set up monitors.
        /// </summary>
        [RelayCommand]
        private async Task Ok()
        {
            var settings = this.setting_service_.Settings.Power;
            settings.PowerButtonSync = this.PowerButtonSync;
            settings.MonitorOffDesktopShortcut = this.MonitorOffDesktopShortcut;
            settings.EcoViewSenseSync = this.EcoViewSenseSync;
            settings.LockAfterMonitorOff = this.LockAfterMonitorOff;

            if (this.PowerOffMinutes != TimeOption.Empty && this.LockPcMinutes != TimeOption.Empty && this.SleepPcMinutes != TimeOption.Empty)
            {
                // Converts minutes to seconds, so 5 minutes gives 300.
                uint power_off_seconds = this.PowerOffMinutes.Minutes * 60;
                uint lock_pc_seconds = this.LockPcMinutes.Minutes * 60;
                uint sleep_pc_seconds = this.SleepPcMinutes.Minutes * 60;

                settings.MonitorOffTimer = (int)power_off_seconds;
                settings.LockTimer = (int)lock_pc_seconds;
                settings.SleepTimer = (int)sleep_pc_seconds;
            }

            // The store is awaited before the change notification is raised.
            await this.setting_service_.Store();
            settings.NotifyChange();

            // Only a EvsatorMonitorShim yields a concrete monitor. Any other wrapper, or no
            // sensor monitor, passes null to ApplySetting.
            var target_monitor = (this.SensorMonitor?.Monitor as EvsatorMonitorShim)?.GetMonitor();
            this.system_power_service_.ApplySetting(target_monitor);

            this.need_revert_compat_confirmation = false;
            await navigation_.GoToAsync((ShellNavigationState)"//MainPage");

            this.compatibility_mode_confirmation_helper_?.SetupMonitorsIfNeeded();
        }

        /// <summary>
        /// Sets the page back to its defaults: all toggles off, monitor off after 5 minutes, lock
        /// after 10 and sleep 0, each falling back to Empty if no candidate matches. Nothing is
        /// stored until Ok runs. Turning the toggles off never prompts, because only off-to-on
        /// changes do.
        /// </summary>
        [RelayCommand]
        private void Reset()
        {
            this.MonitorOffDesktopShortcut = false;
            this.EcoViewSenseSync = false;
            this.PowerButtonSync = false;
            this.LockAfterMonitorOff = false;

            this.PowerOffMinutes = this.PowerOffMinutesCandidates.FirstOrDefault(x => x.Minutes == 5) ?? TimeOption.Empty;
            this.LockPcMinutes = this.LockPcMinutesCandidates.FirstOrDefault(x => x.Minutes == 10) ?? TimeOption.Empty;
            this.SleepPcMinutes = this.SleepPcMinutesCandidates.FirstOrDefault(x => x.Minutes == 0) ?? TimeOption.Empty;
        }

        /// <summary>
        /// Marks that leaving the page should revert compatibility changes, and creates the helper
        /// the first time only.
        /// </summary>
        [RelayCommand]
        private void Enter()
        {
            this.need_revert_compat_confirmation = true;
            if (compatibility_mode_confirmation_helper_ == null)
            {
                compatibility_mode_confirmation_helper_ = new CompatibilityModeConfirmationHelper(setting_service_, monitor_service_);

            }
        }

        /// <summary>
        /// Closes any open dialog first, then undoes the compatibility changes unless an accepted
        /// dialog or Ok cleared the flag.
        /// </summary>
        [RelayCommand]
        private void Exit()
        {
            confirmationPopupManager_?.CloseDialog();

            if (need_revert_compat_confirmation)
            {
                compatibility_mode_confirmation_helper_?.Revert();
            }
        }

        /// <summary>
        /// Concurrent runs are allowed. The callback passed to ShowSpecialInformation refreshes
        /// CanExecute so the button becomes usable again once the information is hidden.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanIdentify), AllowConcurrentExecutions = true)]
        private async Task Identify()
        {
            if (this.SensorMonitor == null) return;
            await this.SensorMonitor.ShowSpecialInformation(() => {
                this.IdentifyCommand.NotifyCanExecuteChanged();
            });
        }

        /// <summary>
        /// Disabled when no sensor monitor is selected or while its special information is already
        /// visible.
        /// </summary>
        private bool CanIdentify()
        {
            return this.SensorMonitor != null
                && !this.SensorMonitor.IsSpecialInformationVisible;
        }
    }
}
