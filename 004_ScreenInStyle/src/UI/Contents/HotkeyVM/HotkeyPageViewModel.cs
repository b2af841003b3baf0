using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Components;
using ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;
using ScreenInStyleCommon.Resources.Strings;
using static ZenlaLio.Emc;

namespace ScreenInStyle.UI.Contents.HotkeyVM;

/// <summary>
/// View model of the hotkey page: the registered hotkeys and the editor of a new one. Edits are made on a copy of
/// the hotkey settings (handed to the layout pages and back as "LatestState") and stored by Ok.
/// </summary>
public partial class HotkeyPageViewModel : ObservableObject, IQueryAttributable
{
    /// <summary>
    /// What a hotkey does.
    /// </summary>
    public enum HotkeyType
    {
        InputPort,
        ColorMode,
        MultiWindow,
    }

    public record HotkeyTypeItem(HotkeyType Type, string Name);

    [ObservableProperty]
    private bool hotkeyEnabled;

    [ObservableProperty]
    private ObservableCollection<RegisteredHotkeyItem> registeredHotkeys = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveCommand))]
    private RegisteredHotkeyItem? selectedRegisteredHotkey;

    [ObservableProperty]
    private List<HotkeyCandidateItem> hotkeyCandidates = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    private HotkeyCandidateItem? selectedHotkeyCandidate;

    [ObservableProperty]
    private List<MonitorItem> monitors = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    private MonitorItem? selectedMonitor;

    [ObservableProperty]
    private List<HotkeyTypeItem> hotkeyTypes = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    private HotkeyTypeItem? selectedHotkeyType;

    [ObservableProperty]
    private List<PortItem> ports = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    private PortItem? selectedPort;

    [ObservableProperty]
    private List<ColorModeItem> colorModes = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RegisterCommand))]
    private ColorModeItem? selectedColorMode;

    private HotkeySettings latest_state_ = new();
    private bool latest_state_received_;
    private CompatibilityModeConfirmationHelper compatibility_mode_confirmation_helper_;
    private Popup? preview_popup_;

    private readonly IAppSettingsService app_settings_service_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly IMonitorService monitor_service_;
    private readonly INavigationService navigation_;
    private readonly IWindowService window_service_;
    private readonly ISuppressToken suppress_token_;

    public HotkeyPageViewModel(IAppSettingsService app_settings_service, IAppCapabilityService app_capability_service, IMonitorService monitor_service, INavigationService navigation, IWindowService window_service, ISuppressToken suppress_token)
    {
        app_settings_service_ = app_settings_service;
        app_capability_service_ = app_capability_service;
        monitor_service_ = monitor_service;
        navigation_ = navigation;
        window_service_ = window_service;
        suppress_token_ = suppress_token;
        compatibility_mode_confirmation_helper_ = new(app_settings_service);
    }

    /// <summary>
    /// Coming back from the layout pages: the edited state, and the multi-window hotkey made there.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValueAs("LatestState", out HotkeySettings? latest_state) && latest_state is not null)
        {
            latest_state_ = latest_state;
            latest_state_received_ = true;
        }
        if (query.TryGetValueAs("CompatibilityModeConfirmationHelper", out CompatibilityModeConfirmationHelper? helper) && helper is not null)
        {
            compatibility_mode_confirmation_helper_ = helper;
        }
        if (query.TryGetValueAs("RegisteringHotkey", out HotkeySetting? registering) && registering is not null)
        {
            AddToLatestState(registering);
        }
        RefreshRegisteredHotkeys();
    }

    [RelayCommand]
    private void Enter()
    {
        suppress_token_.Suppress();
        if (!latest_state_received_)
        {
            // A copy, so that leaving without Ok changes nothing.
            latest_state_ = JsonConvert.DeserializeObject<HotkeySettings>(JsonConvert.SerializeObject(app_settings_service_.Settings.Hotkey))!;
        }
        latest_state_received_ = false;
        HotkeyEnabled = latest_state_.Enabled;

        HotkeyCandidates = app_capability_service_.HotkeyCandidates.Select(x => new HotkeyCandidateItem(x)).ToList();
        var monitors = monitor_service_.SupportedControllableMonitors.OrderBy(x => x.Product).ThenBy(x => x.Serial).ToList();
        Monitors = monitors.Select(x => new MonitorItem(x))
            .Concat(monitors.GroupBy(x => x.Product).Select(x => new MonitorItem(x)))
            .ToList();
        HotkeyTypes =
        [
            new(HotkeyType.InputPort, AppStrings.inputPortSwitch),
            new(HotkeyType.ColorMode, AppStrings.colorMode),
            new(HotkeyType.MultiWindow, AppStrings.pbypPinP),
        ];
        SelectedHotkeyCandidate ??= HotkeyCandidates.FirstOrDefault();
        SelectedMonitor ??= Monitors.FirstOrDefault();
        SelectedHotkeyType ??= HotkeyTypes.First();
        RefreshRegisteredHotkeys();
    }

    [RelayCommand]
    private void Exit()
    {
        HideMultiLayoutPreviewPopup(null);
        preview_popup_?.Dispose();
        preview_popup_ = null;
        suppress_token_.Unsuppress();
    }

    partial void OnHotkeyEnabledChanged(bool value)
    {
        latest_state_.Enabled = value;
    }

    partial void OnSelectedMonitorChanged(MonitorItem? value)
    {
        var monitor = value?.Monitor;
        Ports = monitor?.MonitorCapability?.InputPorts.Select(x => new PortItem(x.Key, x.Value)).ToList() ?? [];
        SelectedPort = Ports.FirstOrDefault();
        ColorModes = monitor is null ? [] : app_capability_service_.AllColorModes
            .Where(x => monitor.IsColorModeSupported((FineContrast)x.Key))
            .Select(x => new ColorModeItem(x.Key, x.Value))
            .ToList();
        SelectedColorMode = ColorModes.FirstOrDefault();
    }

    /// <summary>
    /// Registers the chosen hotkey for the chosen monitor; a multi-window layout is chosen on the layout pages.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRegister))]
    private async Task Register()
    {
        if (SelectedHotkeyCandidate is null || SelectedMonitor is null || SelectedHotkeyType is null)
            return;

        var hotkey = SelectedHotkeyCandidate.Hotkey;
        IMonitor target = SelectedMonitor.IsAny ? new MonitorIdentifier("any", SelectedMonitor.Monitor.Product) : SelectedMonitor.Monitor;
        switch (SelectedHotkeyType.Type)
        {
            case HotkeyType.InputPort when SelectedPort is not null:
                AddToLatestState(new HotkeySetting(hotkey, new HotkeyActionInputPort((UsbCommandInputPort)SelectedPort.Value, null), target));
                break;
            case HotkeyType.ColorMode when SelectedColorMode is not null:
                AddToLatestState(new HotkeySetting(hotkey, new HotkeyActionColorMode((FineContrast)SelectedColorMode.Value), target));
                break;
            case HotkeyType.MultiWindow:
                await navigation_.GoToAsync("//LayoutSelection", new Dictionary<string, object>
                {
                    ["Monitor"] = SelectedMonitor.Monitor,
                    ["Hotkey"] = hotkey,
                    ["LatestState"] = latest_state_,
                    ["IsAny"] = SelectedMonitor.IsAny,
                    ["CompatibilityModeConfirmationHelper"] = compatibility_mode_confirmation_helper_,
                });
                return;
        }
        RefreshRegisteredHotkeys();
    }

    private bool CanRegister() => SelectedHotkeyCandidate is not null && SelectedMonitor is not null && SelectedHotkeyType is not null;

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private void Remove()
    {
        if (SelectedRegisteredHotkey is null)
            return;
        latest_state_.Hotkeys.Remove(SelectedRegisteredHotkey.HotkeySetting);
        RefreshRegisteredHotkeys();
    }

    private bool CanRemove() => SelectedRegisteredHotkey is not null;

    [RelayCommand]
    private async Task Ok()
    {
        var settings = app_settings_service_.Settings.Hotkey;
        settings.Enabled = latest_state_.Enabled;
        settings.Hotkeys.Clear();
        settings.Hotkeys.AddRange(latest_state_.Hotkeys);
        await app_settings_service_.Store();
        settings.NotifyChange();
        await navigation_.GoToAsync("//MainPage");
    }

    [RelayCommand]
    private void ShowMultiLayoutPreviewPopup(RegisteredHotkeyItem? item)
    {
        if (item?.HotkeySetting.Action is not HotkeyActionMultiWindowLayout action)
            return;
        var layout = app_capability_service_.PbyPPinPLayouts
            .FirstOrDefault(x => x.DisplayMode == (uint)action.DisplayMode && x.Layout == (uint)action.DisplayLayout);
        if (layout is null)
            return;

        var port_names = monitor_service_.SupportedControllableMonitors
            .FirstOrDefault(x => x.Product == item.HotkeySetting.Target.Product)?.MonitorCapability?.InputPorts ?? [];
        var ports = port_names.Select(x => new Hotkeys.LayoutPages.PortItem(x.Key, x.Value)).ToList();
        var regions = (layout as PbyPPinPLayout)?.GetEditRegions(new System.Drawing.Rectangle(0, 0, 680, 380))?.ToList() ?? [];
        var items = regions.Select((r, index) => new LayoutSettingItem(
                index == action.UsbWindow, index == action.SoundWindow,
                new Rect(r.X, r.Y, r.Width, r.Height),
                ports, ports.FirstOrDefault(p => index < action.Ports.Count && p.Id == action.Ports[index]),
                true, action.IsSplitDisplaySettingsUsbWindowSupported))
            .ToList();

        preview_popup_?.Dispose();
        preview_popup_ = new Popup(new LayoutPreviewView
        {
            BindingContext = new
            {
                Layout = (ILayout)layout,
                Items = items,
                PinpSize = action.PinPSize is SplitDisplaySize size
                    ? (size == SplitDisplaySize.SplitDisplaySize_Small ? AppStrings.pbyp_pinp_small_window_size_small : AppStrings.pbyp_pinp_small_window_size_large)
                    : null,
            },
        }, window_service_)
        {
            Size = new Size(400, 300),
        };
        preview_popup_.Show();
    }

    [RelayCommand]
    private void HideMultiLayoutPreviewPopup(RegisteredHotkeyItem? item)
    {
        preview_popup_?.Hide();
    }

    /// <summary>
    /// A hotkey stands once: a new setting for the same key replaces the old one.
    /// </summary>
    private void AddToLatestState(HotkeySetting setting)
    {
        latest_state_.Hotkeys.RemoveAll(x => x.Hotkey == setting.Hotkey);
        latest_state_.Hotkeys.Add(setting);
    }

    private void RefreshRegisteredHotkeys()
    {
        var port_names = monitor_service_.SupportedControllableMonitors
            .SelectMany(x => x.MonitorCapability?.InputPorts ?? [])
            .DistinctBy(x => x.Key)
            .Select(x => new PortItem(x.Key, x.Value))
            .ToList();
        var screen_names = monitor_service_.SupportedControllableMonitors
            .SelectMany(x => x.MonitorCapability?.InputPortScreens ?? [])
            .DistinctBy(x => x.Key)
            .Select(x => new PortScreenItem(x.Key, x.Value))
            .ToList();
        RegisteredHotkeys = new(latest_state_.Hotkeys.Select(x => new RegisteredHotkeyItem(x, port_names, screen_names, app_capability_service_.AllColorModes)));
    }
}
