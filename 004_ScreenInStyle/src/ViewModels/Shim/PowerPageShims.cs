using ScreenInStyle.AppSettings;
using ScreenInStyle.Controllers;
using System;
using System.Threading.Tasks;

namespace ScreenInStyle.ViewModels.Shim
{
    /// <summary>
    /// A monitor offered as the EcoView Sense sensor.
    /// </summary>
    public class MonitorItem
    {
        public IEvsatorMonitor Monitor { get; }
        public bool IsSpecialInformationVisible { get; private set; }

        public MonitorItem(IEvsatorMonitor monitor)
        {
            Monitor = monitor;
        }

        /// <summary>
        /// Shows the monitor's identification on its screen for three seconds.
        /// </summary>
        public async Task ShowSpecialInformation(Action notify_state_changed)
        {
            IsSpecialInformationVisible = true;
            notify_state_changed();

            await Task.Run(() =>
            {
                try
                {
                    Monitor.ShowSpecialInformation();
                    Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                    Monitor.HideSpecialInformation();
                }
                catch (EmcException)
                {
                }
            });

            IsSpecialInformationVisible = false;
            notify_state_changed();
        }

        public override string ToString() => Monitor.DisplayProduct + " (" + Monitor.Serial + ")";
    }

    /// <summary>
    /// One choice of a power timer.
    /// </summary>
    public class TimeOption
    {
        public static readonly TimeOption Empty = new TimeOption(0, string.Empty);

        public uint Minutes { get; }
        public string Label { get; }

        public TimeOption(uint minutes, string label)
        {
            Minutes = minutes;
            Label = label;
        }

        public override string ToString() => Label;
    }

    /// <summary>
    /// Asks once before a setting that needs the monitors' compatibility mode is turned on; the
    /// consent is taken back if the page is left without saving.
    /// </summary>
    public class CompatibilityModeConfirmationHelper
    {
        private readonly IAppSettingsService setting_service_;
        private readonly IMonitorService monitor_service_;
        private readonly CompatibilityModeController compatibility_mode_controller_ = new CompatibilityModeController();
        private bool confirmed_;

        public CompatibilityModeConfirmationHelper(IAppSettingsService setting_service, IMonitorService monitor_service)
        {
            setting_service_ = setting_service;
            monitor_service_ = monitor_service;
            compatibility_mode_controller_.KeepAllowUseCompatibilityMode();
        }

        public bool IsConfirmationRequired => !setting_service_.Settings.General.AllowUseCompatibilityMode;

        public void Confirmed()
        {
            setting_service_.Settings.General.AllowUseCompatibilityMode = true;
            confirmed_ = true;
        }

        public void Revert()
        {
            if (confirmed_)
            {
                setting_service_.Settings.General.AllowUseCompatibilityMode = false;
                confirmed_ = false;
            }
        }

        /// <summary>
        /// Re-detects the monitors when the saved setting turned compatibility mode on.
        /// </summary>
        public void SetupMonitorsIfNeeded()
        {
            compatibility_mode_controller_.ConfirmCompatibilityModeOn();
        }
    }
}
