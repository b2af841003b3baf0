using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Slicer.Setting;
using ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.UI.Contents.Slicer;

/// <summary>
/// View model of the Slicer (screen layout) page: Slicer on/off, the layout registered for every monitor, the
/// monitors of a product or one monitor, and the custom layouts made with the layout customizer. Every change is
/// stored at once.
/// </summary>
public partial class SlicerPageViewModel : ObservableObject
{
    /// <summary>
    /// Most custom layouts one can keep.
    /// </summary>
    private const int MaxCustomLayouts = 8;

    [ObservableProperty]
    private bool layoutSelectionEnabled;

    /// <summary>
    /// Preset layouts, then the custom ones, then the "add" item (no layout).
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<LayoutItem> layouts = [];

    [ObservableProperty]
    private LayoutItem? selectedLayout;

    [ObservableProperty]
    private bool isCustomLayoutFull;

    /// <summary>
    /// Targets of a layout among the connected monitors: each monitor, all monitors of each product, every monitor.
    /// </summary>
    [ObservableProperty]
    private List<MonitorItem> monitors = [];

    [ObservableProperty]
    private MonitorItem? selectedMonitor;

    [ObservableProperty]
    private ObservableCollection<RegisteredSettingItem> registeredSettings = [];

    [ObservableProperty]
    private RegisteredSettingItem? selectedRegisteredSetting;

    private bool loading_;
    private LayoutItem? editing_item_;

    private readonly IAppSettingsService app_settings_service_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly ILayoutCustomizer layout_customizer_;
    private readonly IMonitorService monitor_service_;

    public SlicerPageViewModel(IAppSettingsService app_settings_service, IAppCapabilityService app_capability_service, ILayoutCustomizer layout_customizer, IMonitorService monitor_service)
    {
        app_settings_service_ = app_settings_service;
        app_capability_service_ = app_capability_service;
        layout_customizer_ = layout_customizer;
        monitor_service_ = monitor_service;
        layout_customizer_.Done += OnCustomizeDone;
        Load();
    }

    private void Load()
    {
        loading_ = true;
        var settings = app_settings_service_.Settings.Slicer;
        LayoutSelectionEnabled = settings.Enabled;
        Layouts = new(app_capability_service_.SlicerLayoutCandidates.Select(x => new LayoutItem(x))
            .Concat(settings.CustomLayouts.Select(x => new LayoutItem(x, true)))
            .Append(new LayoutItem(null, true)));
        IsCustomLayoutFull = settings.CustomLayouts.Count >= MaxCustomLayouts;
        var selected_id = settings.LayoutSettings.FirstOrDefault(x => x.Type == ConfigType.All)?.LayoutId;
        SelectedLayout = Layouts.FirstOrDefault(x => x.Layout != null && x.Layout.Id == selected_id);
        var monitors = monitor_service_.SupportedControllableMonitors.OrderBy(x => x.Product).ThenBy(x => x.Serial).ToList();
        // MonitorItem takes the first of its monitors, so "every monitor" is offered while one is connected.
        Monitors = monitors.Select(x => new MonitorItem(x))
            .Concat(monitors.GroupBy(x => x.Product).Select(x => new MonitorItem(x, ConfigType.Product)))
            .Concat(monitors.Take(1).Select(_ => new MonitorItem(monitors, ConfigType.Settings)))
            .ToList();
        SelectedMonitor = Monitors.FirstOrDefault();
        LoadRegisteredSettings();
        loading_ = false;
    }

    private void LoadRegisteredSettings()
    {
        RegisteredSettings = new(from setting in app_settings_service_.Settings.Slicer.LayoutSettings
                                 join item in Layouts.Where(x => x.Layout != null) on setting.LayoutId equals item.Layout!.Id
                                 select new RegisteredSettingItem(item, setting.Target));
    }

    partial void OnLayoutSelectionEnabledChanged(bool value)
    {
        if (loading_) return;
        app_settings_service_.Settings.Slicer.Enabled = value;
        _ = Store();
    }

    /// <summary>
    /// Registers the selected layout for the selected target, replacing the setting of that same target only.
    /// </summary>
    [RelayCommand]
    private void Register()
    {
        if (SelectedMonitor is null || SelectedLayout?.Layout is null) return;
        var target = new MonitorIdentifier(
            SelectedMonitor.ConfigType == ConfigType.Specific ? SelectedMonitor.Monitor.Serial : LayoutSetting.Constants.AnyKey,
            SelectedMonitor.ConfigType == ConfigType.Settings ? LayoutSetting.Constants.AnyKey : SelectedMonitor.Monitor.Product);
        var settings = app_settings_service_.Settings.Slicer;
        settings.LayoutSettings.RemoveAll(x => target.IsSameMonitor(x.Target));
        settings.LayoutSettings.Add(new LayoutSetting(SelectedLayout.Layout.Id, target));
        _ = Store();
        LoadRegisteredSettings();
    }

    [RelayCommand]
    private void Remove()
    {
        if (SelectedRegisteredSetting is null) return;
        app_settings_service_.Settings.Slicer.LayoutSettings.Remove(SelectedRegisteredSetting.LayoutSetting);
        _ = Store();
        LoadRegisteredSettings();
    }

    /// <summary>
    /// Opens the layout customizer on the primary screen: a new layout (no parameter), one based on a preset, or a
    /// custom layout to edit.
    /// </summary>
    [RelayCommand]
    private void CreateCustomLayout(LayoutItem? base_item)
    {
        if (base_item?.Custom != true && IsCustomLayoutFull) return;
        var screen = Screen.AllScreens.FirstOrDefault(x => x.IsPrimary) ?? Screen.AllScreens.FirstOrDefault();
        if (screen is null) return;
        editing_item_ = base_item?.Custom == true && base_item.Layout != null ? base_item : null;
        layout_customizer_.OpenCustomizer(screen, base_item?.Layout?.Clone() ?? new GridLayout());
    }

    [RelayCommand]
    private void RemoveCustomLayout(LayoutItem? item)
    {
        if (item?.Custom != true || item.Layout is null) return;
        var settings = app_settings_service_.Settings.Slicer;
        settings.CustomLayouts.RemoveAll(x => x.Id == item.Layout.Id);
        settings.LayoutSettings.RemoveAll(x => x.LayoutId == item.Layout.Id);
        _ = Store();
        Load();
    }

    private void OnCustomizeDone(object? sender, ILayout? layout)
    {
        if (layout is null) return;
        var settings = app_settings_service_.Settings.Slicer;
        if (editing_item_?.Layout is ILayout edited)
        {
            var index = settings.CustomLayouts.FindIndex(x => x.Id == edited.Id);
            // The edited layout keeps its id and names (as on Windows), so its registered settings stay with it.
            if (index >= 0 && layout is GridLayout grid) settings.CustomLayouts[index] = new GridLayout(edited.Id, new(edited.Names), grid.Rows, grid.Columns, grid.CellMap);
        }
        else
        {
            // The customizer's layout has no names; it is named "Custom N" as the Windows page names it.
            var name = AppStrings.custom + " " + (settings.CustomLayouts.Count + 1);
            new LayoutItem(null, true, true) { Layout = layout }.UpdateLayoutNames(new() { ["ja"] = name, ["en"] = name });
            settings.CustomLayouts.Add(layout);
        }
        editing_item_ = null;
        _ = Store();
        Load();
    }

    private async Task Store()
    {
        await app_settings_service_.Store();
        app_settings_service_.Settings.Slicer.NotifyChange();
    }
}
