using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.AutoColorMode;
using ScreenInStyle.AutoColorMode.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Contents.AutoColorModeVM;
using static ZenlaLio.Emc;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// View model of the automatic colour mode page: which colour mode the monitors take while an app is in front,
/// and the mode for all other apps.
/// </summary>
public partial class AutoColorModePageViewModel : ObservableObject
{
    [ObservableProperty]
    private bool enabled;

    /// <summary>
    /// Running apps not registered yet.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AppInfoData> apps = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    private AppInfoData? selectedApp;

    [ObservableProperty]
    private ObservableCollection<RegisteredAppInfoData> registeredApps = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveCommand))]
    private RegisteredAppInfoData? selectedRegisteredApp;

    [ObservableProperty]
    private List<ColorModeItem> colorModes = [];

    /// <summary>
    /// Colour mode given to an app when it is added.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    private ColorModeItem? selectedColorMode;

    [ObservableProperty]
    private bool defaultColorModeEnabled;

    [ObservableProperty]
    private ColorModeItem? defaultColorMode;

    [ObservableProperty]
    private bool isUsbNotConnected;

    private readonly IAppSettingsService app_settings_service_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly IAppMonitor app_monitor_;
    private readonly IMonitorService monitor_service_;
    private readonly INavigationService navigation_;
    private readonly ISuppressToken suppress_token_;

    public AutoColorModePageViewModel(IAppSettingsService app_settings_service, IAppCapabilityService app_capability_service, IAppMonitor app_monitor, IMonitorService monitor_service, INavigationService navigation, ISuppressToken suppress_token)
    {
        app_settings_service_ = app_settings_service;
        app_capability_service_ = app_capability_service;
        app_monitor_ = app_monitor;
        monitor_service_ = monitor_service;
        navigation_ = navigation;
        suppress_token_ = suppress_token;
    }

    [RelayCommand]
    private void Enter()
    {
        suppress_token_.Suppress();
        var settings = app_settings_service_.Settings.AutoColorMode;
        ColorModes = app_capability_service_.AllColorModes
            .Select(x => new ColorModeItem((FineContrast)x.Key, x.Value))
            .ToList();
        Enabled = settings.Enabled;
        DefaultColorModeEnabled = settings.DefaultColorModeEnabled;
        DefaultColorMode = ColorModes.FirstOrDefault(x => x.Mode == settings.DefaultColorMode);
        SelectedColorMode = ColorModes.FirstOrDefault();

        RegisteredApps = new(settings.RegisteredApps.Select(x => new RegisteredAppInfoData(x.App, FindColorMode(x.ColorMode))));
        Apps = new(app_monitor_.GetRunningApps()
            .Where(x => !IsRegistered(x))
            .OrderBy(x => x.DisplayName)
            .Select(x => new AppInfoData(x)));
        IsUsbNotConnected = monitor_service_.AllMonitors.Any(x => x.IsSupported && x is not IEvsatorMonitor);
    }

    [RelayCommand]
    private void Exit()
    {
        suppress_token_.Unsuppress();
    }

    /// <summary>
    /// Registers the selected app with the selected colour mode.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void Add()
    {
        if (SelectedApp is null || SelectedColorMode is null)
            return;
        var app = SelectedApp;
        RegisteredApps.Add(new RegisteredAppInfoData(app.AppInfo, SelectedColorMode));
        Apps.Remove(app);
        SelectedApp = null;
    }

    private bool CanAdd() => SelectedApp is not null && SelectedColorMode is not null;

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private void Remove()
    {
        if (SelectedRegisteredApp is null)
            return;
        var app = SelectedRegisteredApp;
        RegisteredApps.Remove(app);
        Apps.Add(new AppInfoData(app.AppInfo));
        SelectedRegisteredApp = null;
    }

    private bool CanRemove() => SelectedRegisteredApp is not null;

    [RelayCommand]
    private async Task Ok()
    {
        var settings = app_settings_service_.Settings.AutoColorMode;
        settings.Enabled = Enabled;
        settings.DefaultColorModeEnabled = DefaultColorModeEnabled;
        settings.DefaultColorMode = DefaultColorMode?.Mode;
        settings.RegisteredApps.Clear();
        settings.RegisteredApps.AddRange(RegisteredApps.Select(x =>
            new RegisteredApp(x.AppInfo as RunningApp ?? new RunningApp(x.AppInfo.Identifier, x.AppInfo.DisplayName), x.ColorMode.Mode)));
        await app_settings_service_.Store();
        settings.NotifyChange();
        await navigation_.GoToAsync("//MainPage");
    }

    /// <summary>
    /// Back to the defaults: off, no app registered.
    /// </summary>
    [RelayCommand]
    private void Reset()
    {
        Enabled = false;
        DefaultColorModeEnabled = false;
        DefaultColorMode = null;
        foreach (var app in RegisteredApps.ToList())
        {
            Apps.Add(new AppInfoData(app.AppInfo));
        }
        RegisteredApps.Clear();
    }

    private bool IsRegistered(AppInfo app) => RegisteredApps.Any(x => x.AppInfo.Identifier == app.Identifier);

    private ColorModeItem FindColorMode(FineContrast mode)
        => ColorModes.FirstOrDefault(x => x.Mode == mode) ?? new ColorModeItem(mode, mode.ToString());
}
