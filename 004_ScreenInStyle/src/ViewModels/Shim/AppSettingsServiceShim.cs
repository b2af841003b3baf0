using ScreenInStyle.Circadian.Setting;
using ScreenInStyle.MousePointerUtility.Setting;
using ScreenInStyle.MultiMonitorSync.Setting;
using ScreenInStyle.Power.Setting;
using ScreenInStyle.ServerSettings.Setting;
using ScreenInStyleCommon.AppSettings;
using System;
using System.Threading.Tasks;

namespace ScreenInStyle.AppSettings
{
    /// <summary>
    /// The settings the view models read and change. Store saves them.
    /// </summary>
    public interface IAppSettingsService
    {
        AppSettings Settings { get; }

        Task Store();
    }

    /// <summary>
    /// Windows: each section is a view over a config of SettingController, so the values live in
    /// config.json.
    /// </summary>
    public class AppSettings
    {
        public GeneralSettings General { get; } = new GeneralSettings();
        public PowerSettings Power { get; } = new PowerSettings();
        public ServerSettingsSettings ServerSettings { get; } = new ServerSettingsSettings();
        public CircadianSettings Circadian { get; } = new CircadianSettings();
        public MultiMonitorSyncSettings MultiMonitorSync { get; } = new MultiMonitorSyncSettings();
        public MousePointerUtilitySettings MousePointerUtility { get; } = new MousePointerUtilitySettings();
    }

    /// <summary>
    /// A view over otherConfig on the app controller.
    /// </summary>
    public class GeneralSettings : IObservableSetting
    {
        public event EventHandler SettingChanged;

        public bool AutomaticallyCheckForUpdates
        {
            get { return App.appController.settingController.otherConfig.automaticallyCheckForUpdates; }
            set { App.appController.settingController.otherConfig.automaticallyCheckForUpdates = value; }
        }

        public bool SkipMonitorInitialization
        {
            get { return App.appController.settingController.otherConfig.skipMonitorInitialization; }
            set { App.appController.settingController.otherConfig.skipMonitorInitialization = value; }
        }

        public bool AllowUseCompatibilityMode
        {
            get { return App.appController.settingController.otherConfig.allowUseCompatibilityMode; }
            set { App.appController.settingController.otherConfig.allowUseCompatibilityMode = value; }
        }

        public void NotifyChange()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Every shim shares one AppSettings, so a change notified through one reaches the listeners
    /// of all.
    /// </summary>
    public class AppSettingsServiceShim : IAppSettingsService
    {
        private static readonly AppSettings settings = new AppSettings();

        public AppSettings Settings => settings;

        /// <summary>
        /// Writes SettingController's live configs to config.json.
        /// </summary>
        public Task Store()
        {
            App.appController.settingController.serialize();
            return Task.CompletedTask;
        }
    }
}
