using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Channels;
using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate.State;
using ScreenInStyle.UI.Common;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using NLog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using ScreenInStyle.MultiMonitorSync.Setting;
using System.Collections.Generic;
using ScreenInStyleCommon.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// Main page.
/// </summary>
public partial class MainPage : SisContentPage
{
}

/// <summary>
/// View model of the main page.
/// </summary>
public partial class MainPageViewModel : DisposableObservableObject, IMainPageViewModel
{
    /// <summary>
    /// Restrictions associated with menu stuff.
    /// </summary>
    public MenuRestrictions MenuRestrictions { get; }

    /// <summary>
    /// Selected monitor
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(NavigateWithMonitorCommand), nameof(IdentifyMonitorCommand))]
    private MonitorData? selectedMonitor;

    /// <summary>
    /// Monitor List
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<MonitorData> monitors = [];

    /// <summary>
    /// True if new update is available
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(StartUpdateWizardCommand))]
    private bool newUpdateIsAvailable;

    /// <summary>
    /// True if a unsupported monitor exists
    /// </summary>
    [ObservableProperty]
    private bool unsupportedMonitorExists;

    /// <summary>
    /// True if a disconnected monitor exists
    /// </summary>
    [ObservableProperty]
    private bool disconnectedMonitorExists;

    /// <summary>
    /// True if selected monitor is locked
    /// </summary>
    [ObservableProperty]
    private bool selectedMonitorIsLocked;

    /// <summary>
    /// True if AutoEcoView enable Monitor not found
    /// </summary>
    [ObservableProperty]
    private bool autoEcoViewEnableMonitorNotFound;

    /// <summary>
    /// True if colliding AutoEcoView
    /// </summary>
    [ObservableProperty]
    private bool collidingAutoEcoView;

    private readonly IAppSettingsService app_settings_service_;
    private readonly ITimer timer_;
    private readonly IDispatcher dispatcher_;
    private readonly INavigationService navigation_;
    private readonly IMonitorService monitor_service_;
    private readonly ISoftwareUpdateService swup_service_;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="monitor_service"><see cref="IMonitorService"/></param>
    /// <param name="app_settings_service"><see cref="IAppSettingsService"/></param>
    /// <param name="swup_service"><see cref="SoftwareUpdate.ISoftwareUpdateService"/></param>
    /// <param name="dispatcher"><see cref="IDispatcher"/></param>
    /// <param name="navigation"><see cref="INavigationService"/></param>
    /// <param name="timer"><see cref="ITimer"/></param>
    public MainPageViewModel(IMonitorService monitor_service, IAppSettingsService app_settings_service, ISoftwareUpdateService swup_service, IDispatcher dispatcher, INavigationService navigation, ITimer timer)
    {
        monitor_service_ = monitor_service;
        dispatcher_ = dispatcher;
        navigation_ = navigation;
        swup_service_ = swup_service;
        MenuRestrictions = app_settings_service.MenuRestrictions;
        app_settings_service_ = app_settings_service;
        timer_ = timer;

        // The handler is attached once here, but ticks only arrive between Enter (Start) and Exit
        // (Stop). It runs off the UI thread, so PageRefresh dispatches its own UI work.
        timer_.Elapsed += async (_, _) =>
        {
            await PageRefresh();
        };

        UpdateMonitorList();
    }

    /// <summary>
    /// Command executed when the page is opened.
    /// </summary>
    [RelayCommand]
    public async Task Enter()
    {
        // Exit clears DisposableObjects, so each Enter subscribes again. Every monitor or screen
        // change rebuilds the whole list and resets the selection.
        monitor_service_.MonitorsChangedAsObservable()
            .Subscribe(_ => OnMonitorsChanged())
            .AddTo(DisposableObjects);

        monitor_service_.ScreensChangedAsObservable()
            .Subscribe(_ => OnMonitorsChanged())
            .AddTo(DisposableObjects);

        Observable.FromEventPattern<SoftwareUpdateState>(h => swup_service_.StateChanged += h, h => swup_service_.StateChanged -= h)
            .Subscribe(state => NewUpdateIsAvailable = state.EventArgs is NewUpdateAvailable)
            .AddTo(DisposableObjects);

        // Refreshing once before starting the timer shows current state right away instead of
        // after the first tick.
        await PageRefresh();
        timer_.Start();
    }

    /// <summary>
    /// Command executed when the page is closed.
    /// </summary>
    [RelayCommand]
    public void Exit()
    {
        DisposableObjects.Clear();
        timer_.Stop();
    }

    /// <summary>
    /// Page information update.
    /// </summary>
    public async Task PageRefresh()
    {
        // This is awaited so monitor data is refreshed before the flags below are derived from it.
        await dispatcher_.DispatchAsync(() =>
        {
            // Despite the dispatch, PLINQ runs Refresh on worker threads, one call per item and in
            // parallel. Refresh must tolerate that.
            Monitors.AsParallel().ForAll(x => x.Refresh());
        });

        // The CanExecute checks read lock and communication state that Refresh may have changed,
        // so both commands are re-evaluated after each refresh.
        dispatcher_.Dispatch(() =>
        {
            IdentifyMonitorCommand.NotifyCanExecuteChanged();
            NavigateWithMonitorCommand.NotifyCanExecuteChanged();
        });

        SelectedMonitorIsLocked = SelectedMonitor?.IsKeyLocked ?? false;

        // AutoEcoView
        MultiMonitorSyncSettings settings = app_settings_service_.Settings.MultiMonitorSync;
        int counter = await dispatcher_.DispatchAsync(() => Monitors.Count(x => x.AEVCondition.GetValueOrDefault() == Condition.On));

        // With sync on, 0 monitors On shows "not found", 1 shows neither warning, and 3 shows
        // "colliding". With sync off, both warnings are cleared.
        if (settings.SyncAutoEcoView)
        {
            if (counter is 0)
            {
                AutoEcoViewEnableMonitorNotFound = true;
            }
            else
            {
                AutoEcoViewEnableMonitorNotFound = false;
            }

            if (counter >= 2)
            {
                CollidingAutoEcoView = true;
            }
            else
            {
                CollidingAutoEcoView = false;
            }
        }
        else
        {
            AutoEcoViewEnableMonitorNotFound = false;
            CollidingAutoEcoView = false;
        }

        // The state is also polled here, so the flag is correct even if the state changed before
        // Enter subscribed to StateChanged.
        NewUpdateIsAvailable = swup_service_.CurrentState is NewUpdateAvailable;
    }

    /// <summary>
    /// Called when the selected monitor changes.
    /// </summary>
    /// <param name="value">New selected monitor</param>
    partial void OnSelectedMonitorChanged(MonitorData? value)
    {
        // Only an IEvsatorMonitor can report a lock. A null selection gives false.
        SelectedMonitorIsLocked = value?.Monitor is IEvsatorMonitor && (value?.IsKeyLocked ?? false);
    }

    #region Command

    /// <summary>
    /// Command to navigate.
    /// </summary>
    /// <param name="page"></param>
    /// <returns></returns>
    [RelayCommand(CanExecute = nameof(CanNavigate))]
    public async Task Navigate(string page)
    {
        await navigation_.GoToAsync(page);
    }

    /// <summary>
    /// Command to navigate with monitor.
    /// </summary>
    /// <param name="page"></param>
    /// <returns></returns>
    [RelayCommand(CanExecute = nameof(CanNavigateWithMonitor))]
    public async Task NavigateWithMonitor(string page)
    {
        // CanNavigateWithMonitor already requires an IEvsatorMonitor, but the selection can
        // change between the check and the run, so this is checked again.
        if (SelectedMonitor?.Monitor is IEvsatorMonitor monitor)
        {
            // The target page receives the monitor under the key "Monitor".
            await navigation_.GoToAsync(page, new Dictionary<string, object>()
            {
                { "Monitor", monitor },
            });
        }
    }

    /// <summary>
    /// Command to send information string to specified monitor so that identies the monitor.
    /// </summary>
    /// <returns></returns>
    [RelayCommand(CanExecute = nameof(CanIdentifyMonitor), AllowConcurrentExecutions = true)]
    public async Task IdentifyMonitor()
    {
        if (SelectedMonitor is null)
        {
            return;
        }

        // Concurrent runs are allowed. Repeats are blocked instead by IsSpecialInformationVisible
        // in CanIdentifyMonitor, and the callback re-raises CanExecute so the button follows that
        // state.
        await SelectedMonitor.ShowSpecialInformation(() => IdentifyMonitorCommand.NotifyCanExecuteChanged());
    }

    /// <summary>
    /// Command for update from the lower-right button.
    /// </summary>
    [RelayCommand(CanExecute = nameof(NewUpdateIsAvailable))]
    public void StartUpdateWizard()
    {
        swup_service_.StartUpdateWizard();
    }

    #region ICondition

    /// <summary>
    /// Routes not listed here are always allowed.
    /// </summary>
    private bool CanNavigate(string page)
    {
        return page switch
        {
            "//Slicer" => !MenuRestrictions.Slicer,
            "//Hotkey" => !MenuRestrictions.Hotkey,
            "//MyColorSetting" => !MenuRestrictions.MyColor,
            "//MultiMonitorSync" => !MenuRestrictions.MultiMonitorSync,
            "//AutoColorMode" => !MenuRestrictions.AutoColorMode,
            _ => true,
        };
    }

    private bool CanNavigateWithMonitor(string page)
    {
        // p0 covers the monitor's state, and p1 covers the menu restriction for the route. Both
        // must hold.
        bool p0 = SelectedMonitor?.Monitor is IEvsatorMonitor && SelectedMonitor.Monitor.IsSupported && SelectedMonitor.IsCommunicatable && !SelectedMonitor.IsKeyLocked;
        bool p1;

        p1 = page switch
        {
            "//ColorAdjust" => !MenuRestrictions.ColorAdjust,
            "//VolumeAndEco" => !MenuRestrictions.VolumeAndEco,
            _ => true,
        };

        return p0 && p1;
    }

    private bool CanIdentifyMonitor()
    {
        return
            SelectedMonitor?.Monitor is IEvsatorMonitor &&
            SelectedMonitor.Monitor.IsSupported &&
            SelectedMonitor.IsCommunicatable &&
            !SelectedMonitor.IsKeyLocked &&
            !SelectedMonitor.IsSpecialInformationVisible;
    }

    #endregion

    #endregion

    #region

    /// <summary>
    /// Update monitor list form <see cref="IMonitorService.AllMonitors"/>.
    /// </summary>
    private void UpdateMonitorList()
    {
        dispatcher_.Dispatch(() =>
        {
            // The selection is cleared before the list is emptied so that no stale MonitorData
            // stays selected.
            SelectedMonitor = null;
            Monitors.Clear();

            // Monitors with an empty product name are left out. Sorting by product and then serial
            // keeps the order the same across rebuilds.
            monitor_service_.AllMonitors
                .Where(x => x.Product != "")
                .OrderBy(x => x.Product)
                .ThenBy(x => x.Serial)
                .Select(x => new MonitorData(x))
                .ForEach(x => Monitors.Add(x));

            Monitors.AsParallel().ForAll(x => x.Refresh());

            UnsupportedMonitorExists = Monitors.Any(x => !x.Monitor.IsSupported);
            // Disconnected means the monitor is supported but is not an IEvsatorMonitor.
            DisconnectedMonitorExists = Monitors.Any(x => x.Monitor.IsSupported && x.Monitor is not IEvsatorMonitor);

            // The first monitor is selected, or null when the list is empty.
            SelectedMonitor = Monitors.FirstOrDefault();
        });
    }

    private void OnMonitorsChanged()
    {
        UpdateMonitorList();
    }

    #endregion
}
