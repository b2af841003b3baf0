using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Contents.Slicer;

namespace ScreenInStyle.UI.Contents.MultiMonitorSyncVM;

/// <summary>
/// View model of the multi-monitor sync settings page: which settings follow the last-changed monitor, and which
/// monitor's sensor drives AutoEcoView.
/// </summary>
public partial class MultiMonitorSyncPageViewModel : ObservableObject
{
    [ObservableProperty]
    private bool syncColorMode;

    [ObservableProperty]
    private bool syncBrightness;

    [ObservableProperty]
    private bool syncContrast;

    [ObservableProperty]
    private bool syncColorTemperature;

    [ObservableProperty]
    private bool syncGamma;

    [ObservableProperty]
    private bool syncAutoEcoView;

    /// <summary>
    /// Monitors whose AutoEcoView sensor can be used.
    /// </summary>
    [ObservableProperty]
    private List<MonitorItem> monitors = [];

    /// <summary>
    /// The sensor monitor: AutoEcoView is on for it alone.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(IdentifyCommand))]
    private MonitorItem? selectedMonitor;

    [ObservableProperty]
    private bool isAutoEcoViewMonitorNotFound;

    [ObservableProperty]
    private bool isUsbNotConnected;

    private readonly IMonitorService monitor_service_;
    private readonly IAppSettingsService app_settings_service_;
    private readonly INavigationService navigation_;
    private readonly ISuppressToken suppress_token_;

    public MultiMonitorSyncPageViewModel(IMonitorService monitor_service, IAppSettingsService app_settings_service, INavigationService navigation, ISuppressToken suppress_token)
    {
        monitor_service_ = monitor_service;
        app_settings_service_ = app_settings_service;
        navigation_ = navigation;
        suppress_token_ = suppress_token;
    }

    [RelayCommand]
    private void Enter()
    {
        suppress_token_.Suppress();
        var settings = app_settings_service_.Settings.MultiMonitorSync;
        (SyncColorMode, SyncBrightness, SyncContrast, SyncColorTemperature, SyncGamma, SyncAutoEcoView) =
            (settings.SyncColorMode, settings.SyncBrightness, settings.SyncContrast, settings.SyncColorTemperature, settings.SyncGamma, settings.SyncAutoEcoView);

        var monitors = monitor_service_.SupportedControllableMonitors
            .Where(x => x.IsAutoEcoViewSupported)
            .OrderBy(x => x.Product).ThenBy(x => x.Serial)
            .ToList();
        Monitors = monitors.Select(x => new MonitorItem(x)).ToList();
        SelectedMonitor = Monitors.FirstOrDefault(x => ((IEvsatorMonitor)x.Monitor).AutoEcoView == Condition.On) ?? Monitors.FirstOrDefault();

        IsUsbNotConnected = monitor_service_.AllMonitors.Any(x => x.IsSupported && x is not IEvsatorMonitor);
        IsAutoEcoViewMonitorNotFound = SyncAutoEcoView && !monitors.Any(x => x.AutoEcoView == Condition.On);
    }

    [RelayCommand]
    private void Exit()
    {
        suppress_token_.Unsuppress();
    }

    [RelayCommand]
    private async Task Ok()
    {
        var settings = app_settings_service_.Settings.MultiMonitorSync;
        settings.SyncColorMode = SyncColorMode;
        settings.SyncBrightness = SyncBrightness;
        settings.SyncContrast = SyncContrast;
        settings.SyncColorTemperature = SyncColorTemperature;
        settings.SyncGamma = SyncGamma;
        settings.SyncAutoEcoView = SyncAutoEcoView;

        // One sensor monitor: AutoEcoView on for the chosen monitor, off for the others.
        if (SyncAutoEcoView && SelectedMonitor?.Monitor is IEvsatorMonitor sensor)
        {
            await monitor_service_.ScheduleTask(monitors =>
            {
                foreach (var monitor in monitors.Where(x => x.IsAutoEcoViewSupported))
                {
                    monitor.AutoEcoView = monitor == sensor ? Condition.On : Condition.Off;
                }
            });
        }

        await app_settings_service_.Store();
        settings.NotifyChange();
        await navigation_.GoToAsync("//MainPage");
    }

    /// <summary>
    /// Back to the defaults: nothing is synchronized.
    /// </summary>
    [RelayCommand]
    private void Reset()
    {
        (SyncColorMode, SyncBrightness, SyncContrast, SyncColorTemperature, SyncGamma, SyncAutoEcoView) = (false, false, false, false, false, false);
    }

    [RelayCommand(CanExecute = nameof(CanIdentify))]
    private async Task Identify()
    {
        if (SelectedMonitor?.Monitor is IEvsatorMonitor monitor)
        {
            await new MonitorData(monitor).ShowSpecialInformation(() => { });
        }
    }

    private bool CanIdentify() => SelectedMonitor is not null;
}
