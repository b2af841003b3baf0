using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MyColor;
using ScreenInStyle.UI.Contents.Slicer;
using ScreenInStyleCommon.Resources.Strings;
using static ZenlaLio.Emc;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// One line of the imported colour settings: what (Key) and its value.
/// </summary>
public class MyColorSettingsUIListData(string key, string value)
{
    public string Key { get; set; } = key;

    public string Value { get; set; } = value;

    public string DisplayText => $"{Key}: {Value}";
}

/// <summary>
/// View model of the MyColor settings page: the colour settings imported from a reference monitor, applied to the
/// monitors by MyColorService (by hand from the menu-bar menu, or automatically).
/// </summary>
public partial class MyColorSettingPageViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHowToApply))]
    private bool enabled;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHowToApply))]
    private bool autoApply;

    [ObservableProperty]
    private List<MonitorItem> monitors = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(IdentifyCommand), nameof(ImportCommand))]
    private MonitorItem? selectedMonitor;

    [ObservableProperty]
    private List<MyColorSettingsUIListData> myColorSettingsUIList = [];

    [ObservableProperty]
    private bool isDICOMMode;

    [ObservableProperty]
    private bool isUsingAutoEcoView;

    [ObservableProperty]
    private bool isUsbNotConnected;

    /// <summary>
    /// Without automatic application the settings are applied from the menu-bar icon; the page says how.
    /// </summary>
    public bool IsHowToApply => Enabled && !AutoApply;

    private MyColorConfiguration? configuration_;

    private readonly IMonitorService monitor_service_;
    private readonly IAppSettingsService app_settings_service_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly INavigationService navigation_;
    private readonly ISuppressToken suppress_token_;

    public MyColorSettingPageViewModel(IMonitorService monitor_service, IAppSettingsService app_settings_service, IAppCapabilityService app_capability_service, INavigationService navigation, ISuppressToken suppress_token)
    {
        monitor_service_ = monitor_service;
        app_settings_service_ = app_settings_service;
        app_capability_service_ = app_capability_service;
        navigation_ = navigation;
        suppress_token_ = suppress_token;
    }

    [RelayCommand]
    private void Enter()
    {
        suppress_token_.Suppress();
        var settings = app_settings_service_.Settings.MyColor;
        Enabled = settings.Enabled;
        AutoApply = settings.AutoApply;
        SetConfiguration(settings.Configuration);

        Monitors = monitor_service_.SupportedControllableMonitors
            .OrderBy(x => x.Product).ThenBy(x => x.Serial)
            .Select(x => new MonitorItem(x))
            .ToList();
        SelectedMonitor = Monitors.FirstOrDefault(x => x.Monitor.Product == configuration_?.Product && x.Monitor.Serial == configuration_?.Serial)
            ?? Monitors.FirstOrDefault();
        IsUsbNotConnected = monitor_service_.AllMonitors.Any(x => x.IsSupported && x is not IEvsatorMonitor);
    }

    [RelayCommand]
    private void Exit()
    {
        suppress_token_.Unsuppress();
    }

    /// <summary>
    /// Takes the reference monitor's current colour settings.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelectedMonitor))]
    private void Import()
    {
        if (SelectedMonitor?.Monitor is IEvsatorMonitor monitor)
        {
            SetConfiguration(MyColorConfiguration.CreateFrom(monitor));
        }
    }

    [RelayCommand]
    private async Task Ok()
    {
        var settings = app_settings_service_.Settings.MyColor;
        settings.Enabled = Enabled;
        settings.AutoApply = AutoApply;
        settings.Configuration = configuration_;
        await app_settings_service_.Store();
        settings.NotifyChange();
        await navigation_.GoToAsync("//MainPage");
    }

    /// <summary>
    /// Back to the defaults: off, nothing imported.
    /// </summary>
    [RelayCommand]
    private void Reset()
    {
        Enabled = false;
        AutoApply = false;
        SetConfiguration(null);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedMonitor))]
    private async Task Identify()
    {
        if (SelectedMonitor?.Monitor is IEvsatorMonitor monitor)
        {
            await new MonitorData(monitor).ShowSpecialInformation(() => { });
        }
    }

    private bool HasSelectedMonitor() => SelectedMonitor?.Monitor is IEvsatorMonitor;

    partial void OnSelectedMonitorChanged(MonitorItem? value)
    {
        var monitor = value?.Monitor as IEvsatorMonitor;
        try
        {
            IsUsingAutoEcoView = monitor?.AutoEcoView == Condition.On;
            IsDICOMMode = monitor?.FineContrast == FineContrast.DICOM;
        }
        catch (Exception)
        {
            IsUsingAutoEcoView = false;
            IsDICOMMode = false;
        }
    }

    private void SetConfiguration(MyColorConfiguration? configuration)
    {
        configuration_ = configuration;
        var list = new List<MyColorSettingsUIListData>();
        if (configuration is not null)
        {
            list.Add(new(AppStrings.monitor, $"{configuration.Product} ({configuration.Serial})"));
            if (configuration.ColorMode is FineContrast mode)
                list.Add(new(AppStrings.colorMode, app_capability_service_.AllColorModes.TryGetValue((uint)mode, out var name) ? name : mode.ToString()));
            if (configuration.Brightness is uint brightness)
                list.Add(new(AppStrings.brightness, brightness.ToString()));
            if (configuration.Contrast is double contrast)
                list.Add(new(AppStrings.contrast, $"{contrast:P0}"));
            if (configuration.ColorTemperature is uint temperature)
                list.Add(new(AppStrings.colorTemperature, $"{temperature}K"));
            if (configuration.Gamma is double gamma)
                list.Add(new(AppStrings.gamma, gamma.ToString("0.0")));
            if (configuration.AutoEcoViewSetting is not null)
                list.Add(new(AppStrings.autoEcoView, configuration.AutoEcoViewSetting.AutoEcoViewEnabled == Condition.On ? AppStrings.on : AppStrings.off));
        }
        MyColorSettingsUIList = list;
    }
}
