using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using static ZenlaLio.Emc;
using NLog;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;
using ScreenInStyle.I18n;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.Input;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

public partial class LayoutSelectionPageViewModel : ObservableObject, IQueryAttributable
{
    private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();

    private readonly INavigationService navigation_;
    private readonly IAppCapabilityService capability_service_;
    private readonly ISuppressToken suppress_token_;

    private IEvsatorMonitor? target_monitor_;
    private Hotkey.Hotkey? target_hotkey_;
    private HotkeySettings? latest_state_;
    private bool is_any_;
    private CompatibilityModeConfirmationHelper? compatibility_mode_confirmation_helper_;

    [ObservableProperty]
    private RangedObservableCollection<LayoutItemGroup> layoutGroups = new();
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(NextCommand))]
    private LayoutItem? selectedLayout;
    
    private bool CanNext()
    {
        // Re-checked on every selection change through NotifyCanExecuteChangedFor.
        return SelectedLayout != null;
    }
    
    public LayoutSelectionPageViewModel(
        INavigationService navigation, IAppCapabilityService capability_service, ISuppressToken suppress_token)
    {
        this.navigation_ = navigation;
        this.capability_service_ = capability_service;
        this.suppress_token_ = suppress_token;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValueAs("Monitor", out target_monitor_))
        {
            try
            {
                var supported_layouts = target_monitor_.AvailableSplitDisplayLayouts;
                this.capability_service_.PbyPPinPLayouts
                    .Where(x =>
                    {
                        var display_mode = (SplitDisplayMode)x.DisplayMode;
                        var layout = (SplitDisplayLayout)x.Layout;
                        // A layout is listed only when the monitor reports its display mode and
                        // that mode's flags include the layout. ContainsKey comes first so the
                        // indexer never sees a missing mode.
                        return supported_layouts.ContainsKey(display_mode) && supported_layouts[display_mode].HasFlag(layout);
                    })
                    .Select(x => new LayoutItem(x))
                    .GroupBy(x => x.Layout.GroupFor(CultureInfo.CurrentUICulture))
                    .ForEach(x => this.LayoutGroups.Add(new LayoutItemGroup(x.Key, x.ToList())));
            }
            catch (ZenlaLio.UnsupportedCommandException)
            {
                // Errors are logged and swallowed. The list stays empty and the remaining query
                // keys are still read.
                logger_.Error("Not supported monitor.");
            }
            catch (ZenlaLio.EmcException e)
            {
                logger_.Error(e, "Failed to load layout data.");
            }
        }

        query.TryGetValueAs("Hotkey", out target_hotkey_);
        query.TryGetValueAs("LatestState", out latest_state_);
        if (query.TryGetValueAs("Layout", out LayoutItem? selected_layout))
        {
            // 戻って来た時に必要
            _ = Task.Run(() =>
            {
                Task.Delay(500);
                // The returned item is a different instance from the rebuilt list, so it is
                // matched by Layout.Id. With no match the selection becomes null and Next stays
                // disabled.
                this.SelectedLayout = this.LayoutGroups
                    .SelectMany(g => g.Where(x => x.Layout.Id == selected_layout.Layout.Id))
                    .FirstOrDefault();
            });
        }
        query.TryGetValueAs("IsAny", out this.is_any_);
        query.TryGetValueAs("CompatibilityModeConfirmationHelper", out this.compatibility_mode_confirmation_helper_);
    }

    [RelayCommand]
    private void Enter()
    {
        // Paired with Exit, which lifts the suppression.
        this.suppress_token_.Suppress();
    }

    [RelayCommand]
    private void Exit()
    {
        this.suppress_token_.Unsuppress();
    }

    [RelayCommand(CanExecute = nameof(CanNext))]
    private async Task Next()
    {
        // Forwards all state plus the selection, so the next page can send "Layout" back and
        // restore it here.
        await this.navigation_.GoToAsync("//LayoutSetting", new Dictionary<string, object?> {
            ["Monitor"] = this.target_monitor_,
            ["Hotkey"] = this.target_hotkey_,
            ["Layout"] = this.SelectedLayout,
            ["LatestState"] = this.latest_state_,
            ["IsAny"] = is_any_,
            ["CompatibilityModeConfirmationHelper"] = compatibility_mode_confirmation_helper_
        });
    }

    [RelayCommand]
    private async Task Prev()
    {
        // Going back drops "Layout" and adds "Action".
        await this.navigation_.GoToAsync("//Hotkey", new Dictionary<string, object?> {
            ["Monitor"] = this.target_monitor_,
            ["Hotkey"] = this.target_hotkey_,
            ["LatestState"] = latest_state_,
            ["Action"] = "MultiWindow",
            ["IsAny"] = is_any_,
            ["CompatibilityModeConfirmationHelper"] = compatibility_mode_confirmation_helper_
        });
    }
}

public class LayoutItem(IPbyPPinPLayout layout)
{
    public IPbyPPinPLayout Layout { get; } = layout;
    /// <summary>
    /// Read on each access, so it follows the current UI culture.
    /// </summary>
    public string Name => Layout.NameFor(CultureInfo.CurrentUICulture);
}

public class LayoutItemGroup: List<LayoutItem>
{
    public string Group { get; private set; }

    public LayoutItemGroup(string group, List<LayoutItem> layouts) : base(layouts)
    {
        this.Group = group;
    }
}
