using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Slicer.Setting;
using ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

namespace ScreenInStyle.UI.Contents.Slicer;

/// <summary>
/// View model of the Slicer (screen layout) page: Slicer on/off, the layout used on every monitor, and the custom
/// layouts made with the layout customizer. Every change is stored at once.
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

    private bool loading_;
    private LayoutItem? editing_item_;

    private readonly IAppSettingsService app_settings_service_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly ILayoutCustomizer layout_customizer_;

    public SlicerPageViewModel(IAppSettingsService app_settings_service, IAppCapabilityService app_capability_service, ILayoutCustomizer layout_customizer)
    {
        app_settings_service_ = app_settings_service;
        app_capability_service_ = app_capability_service;
        layout_customizer_ = layout_customizer;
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
        loading_ = false;
    }

    partial void OnLayoutSelectionEnabledChanged(bool value)
    {
        if (loading_) return;
        app_settings_service_.Settings.Slicer.Enabled = value;
        _ = Store();
    }

    /// <summary>
    /// The selected layout is used on every monitor.
    /// </summary>
    partial void OnSelectedLayoutChanged(LayoutItem? value)
    {
        if (loading_ || value?.Layout is null) return;
        var settings = app_settings_service_.Settings.Slicer;
        settings.LayoutSettings.Clear();
        settings.LayoutSettings.Add(new LayoutSetting(value.Layout.Id, new MonitorIdentifier(LayoutSetting.Constants.AnyKey, LayoutSetting.Constants.AnyKey)));
        _ = Store();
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
            if (index >= 0) settings.CustomLayouts[index] = layout;
        }
        else
        {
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
