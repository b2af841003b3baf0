/*
 * View model for a colour-adjustment page. It reads a monitor's colour mode, brightness, colour
 * temperature, gamma and gain into bindable properties and writes the user's edits back to that
 * monitor. The monitor arrives through the "Monitor" navigation query. InitializeMonitor builds
 * the choice lists, then RefreshMonitorData loads the current values while
 * disable_apply_to_monitor_ stops the change handlers from echoing them back. Each
 * property-changed hook goes through an Apply* method to ApplyStateToMonitor, which runs off the
 * UI thread inside HandleCommunicationErrorAsync; an EmcException there sets IsUsbAvailable to
 * false. The snapshot in undo_state_ is restored on Exit unless Ok saved first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenlaLio;
using static ZenlaLio.Emc;
using Microsoft.Maui.Dispatching;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyle.UI.Contents.ColorAdjust;

namespace ScreenInStyle.UI.Contents;

public partial class ColorAdjustPageViewModel : ObservableObject, IQueryAttributable
{
    private readonly INavigationService navigation_;
    private readonly IWindowService window_service_;
    private readonly ISuppressToken suppress_token_;
    private readonly IAppCapabilityService app_capability_service_;
    private readonly IMonitorDataCollector monitor_data_collector_;
    private readonly IDispatcher dispatcher_;

    /// <summary>
    /// Stays null until a valid monitor is supplied by the query; most members return early or do
    /// nothing while it is null.
    /// </summary>
    private IEvsatorMonitor? monitor_ = null;
    /// <summary>
    /// Set while this class itself assigns the bound properties (refresh, ApplyGain) so the
    /// On*Changed handlers skip writing those values to the monitor; it also makes HasChanges
    /// return false.
    /// </summary>
    private bool disable_apply_to_monitor_ = false;
    
    #region プロパティで管理する値

    [ObservableProperty]
    private ColorModeItem? currentColorMode;

    [ObservableProperty]
    private bool brightnessAdjustable;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    private uint currentBrightness;

    [ObservableProperty]
    private bool colorTemperatureAdjustable;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    private ColorTemperatureItem? currentColorTemperature;

    [ObservableProperty]
    private bool gammaAdjustable;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    private GammaItem? currentGamma;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(MoveColorMapCommand))]
    private bool gainAdjustable;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(MoveColorMapCommand))]
    private bool gainNumericAdjustable;

    [ObservableProperty]
    private Condition isAevEnabled;

    /// <summary>
    /// Starts true and is only ever set to false here, after a communication error; that flips the
    /// dependent commands' CanExecute.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand)), NotifyCanExecuteChangedFor(nameof(ResetCommand)), NotifyCanExecuteChangedFor(nameof(ShowWhitePatchCommand))]
    private bool isUsbAvailable = true;

    #endregion

    /// <summary>
    /// Snapshot taken whenever RefreshMonitorData runs with true: at first load, after Reset and
    /// after a colour mode change. Undo therefore returns to the latest of these, not necessarily
    /// the state at page entry.
    /// </summary>
    private State? undo_state_ = null;
    /// <summary>
    /// Cleared by Ok so that a later Exit does not revert values that were just saved.
    /// </summary>
    private bool require_undo_ = true;

    /// <summary>
    /// Keyed by screen Identifier, so each screen has at most one white patch window open.
    /// </summary>
    private readonly Dictionary<string, Window> white_patch_windows_ = [];

    public ColorAdjustPageViewModel(INavigationService navigation, IWindowService window_service, ISuppressToken suppress_token, IAppCapabilityService app_capability_service, IMonitorDataCollector monitor_data_collector, IDispatcher dispatcher)
    {
        navigation_ = navigation;
        window_service_ = window_service;
        suppress_token_ = suppress_token;
        app_capability_service_ = app_capability_service;
        monitor_data_collector_ = monitor_data_collector;
        dispatcher_ = dispatcher;

        // 検出したGain変更を適用する
        gainData.GainChanged.Subscribe(async (x) =>
        {
            await dispatcher_.DispatchAsync(() => ApplyGain(x));
        });
    }

    /// <summary>
    /// async void: an exception other than EmcException from InitializeMonitor, such as the
    /// invalid-monitor one, is not caught here.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("Monitor", out var monitor))
        {
            await InitializeMonitor(monitor);
        }
    }

    [RelayCommand]
    private void Enter()
    {
        // Paired with Unsuppress in Exit.
        suppress_token_.Suppress(); 
    }

    [RelayCommand]
    private async Task Exit()
    {
        // Order matters: revert the monitor first, then close the patch windows (which restores
        // the main window's front-most state), then unsuppress.
        if (require_undo_)
        {
            await Undo();
        }
        CloseWhitePatchs();
        suppress_token_.Unsuppress();
    }

    [RelayCommand]
    private async Task Ok()
    {
        require_undo_ = false;
        await Save();
        await navigation_.GoToAsync("//MainPage");
    }

    [RelayCommand(CanExecute = nameof(HasChanges))]
    private async Task Undo()
    {
        // Writes every non-null field of the snapshot back. It refreshes with false so the
        // snapshot is kept and Undo stays meaningful.
        if (undo_state_ == null || !IsUsbAvailable) return;
        await Task.Run(async () =>
        {
            await ApplyStateToMonitor(undo_state_);
            await RefreshMonitorData(false);
        });
    }

    [RelayCommand(CanExecute = nameof(CanReset))]
    private async Task Reset()
    {
        // The reset values become the new undo baseline through the true refresh.
        await HandleCommunicationErrorAsync(() => monitor_?.Reset(ResetParameter.ColorAndSETUP));
        await RefreshMonitorData(true);
    }

    [RelayCommand(CanExecute = nameof(CanMoveColorMap))]
    private void MoveColorMap(string direction)
    {
        GainData.MoveMarker(direction);
    }

    [RelayCommand(CanExecute = nameof(CanSendUsbCommand))]
    private void ShowWhitePatch()
    {
        // Screens that already have a patch are skipped, so calling this again only opens windows
        // for uncovered screens. Each window fills that screen's working area.
        monitor_data_collector_.AllScreens()
            .Where((scr) => !white_patch_windows_.ContainsKey(scr.Identifier))
            .Select((scr) =>
            {
                var window = new FramelessWindow(new WhitePatchPage(), false)
                {
                    MaximizeButtonEnabled = false,
                    MinimizeButtonEnabled = false
                };
                window.SetWindowPosition(new(scr.WorkingArea.X, scr.WorkingArea.Y));
                window.SetWindowSize(new(scr.WorkingArea.Width, scr.WorkingArea.Height));
                // Stopping any one patch window closes all of them.
                window.Stopped += (_, _) =>
                {
                    white_patch_windows_.Remove(scr.Identifier);
                    CloseWhitePatchs();
                };
                return (scr.Identifier, window);
            })
            .ForEach((x) =>
            {
                white_patch_windows_.Add(x.Identifier, x.window);
                window_service_.OpenWindow(x.window);
                SetFrontMostStatus();
            });
    }

    private void CloseWhitePatchs()
    {
        white_patch_windows_.ForEach((window) =>
        {
            window_service_.CloseWindow(window.Value);
        });
        white_patch_windows_.Clear();
        SetFrontMostStatus();
    }

    private bool HasChanges()
    {
        // A field counts as changed only when the snapshot has a value for it. Gamma uses a 0.01
        // tolerance: 2.2 against 2.205 is unchanged, 2.2 against 2.25 is changed. Gain counts only
        // when the snapshot's colour temperature was 0.
        if (disable_apply_to_monitor_ || !IsUsbAvailable || undo_state_ == null) return false;
        var is_changed_brightness = undo_state_.Brightness != null && CurrentBrightness != undo_state_.Brightness;
        var is_changed_color_temperatures = undo_state_.ColorTemperature != null && CurrentColorTemperature != null && CurrentColorTemperature.ColorTemperature != undo_state_.ColorTemperature;
        var is_changed_gamma = undo_state_.Gamma != null && CurrentGamma?.Gamma != null && Math.Abs(CurrentGamma.Gamma - undo_state_.Gamma!.Value) > 0.01d;
        var is_changed_gain = undo_state_.Gain != null && GainData.CurrentGain != null && undo_state_.ColorTemperature is 0 && GainData.CurrentGain != undo_state_.Gain;
        return is_changed_brightness || is_changed_color_temperatures || is_changed_gamma || is_changed_gain;
    }

    private bool CanMoveColorMap()
    {
        return IsUsbAvailable && GainAdjustable && GainNumericAdjustable;
    }

    private bool CanReset()
    {
        // Needs the monitor to report Reset as adjustable for the current colour mode, not just a
        // connected device.
        return IsUsbAvailable && monitor_ != null && CurrentColorMode != null && monitor_.IsColorParamAdjustable(CurrentColorMode.Mode, ColorParams.Reset);
    }

    private bool CanSendUsbCommand()
    {
        return IsUsbAvailable;
    }

    /// <summary>
    /// 指定されたモニタの機能を確認して初期化を行います。
    /// </summary>
    /// <param name="monitor"></param>
    private async Task InitializeMonitor(object monitor)
    {
        try
        {
            // Any query value that is not an IEvsatorMonitor is rejected before the monitor's
            // capabilities are read.
            monitor_ = monitor as IEvsatorMonitor;
            // This exception is not an EmcException, so the catch below does not handle it.
            if (monitor_ == null) throw new InvalidOperationException("Invalid monitor.");
            SetupConstantData();
            await RefreshMonitorData(true);
        }
        catch (EmcException e)
        {
            IsUsbAvailable = false;
            logger_.Error(e);
        }
    }

    private void SetupConstantData()
    {
        if (monitor_ == null) return;
        // Only modes the monitor supports are listed; the capability keys are cast to
        // FineContrast.
        ColorModes = app_capability_service_.AllColorModes
            .Where((x) => monitor_.IsColorModeSupported((FineContrast)x.Key))
            .Select((x) => new ColorModeItem((FineContrast)x.Key, x.Value))
            .ToList();
        // Definitions with any zero channel are dropped. A temperature of 0 shows the localized
        // off text; 6500, for example, shows "6500 K".
        ColorTemperatures = monitor_.GainDefinitions
            .Where((x) => x.Red != 0 && x.Green != 0 && x.Blue != 0)
            .Select((x) => new ColorTemperatureItem((uint)x.ColorTemperature!, (uint)x.ColorTemperature == 0 ? AppStrings.off : $"{x.ColorTemperature} K"))
            .ToList();
        // Negative gammas show as "Paper"; others use one decimal, so 2.2 shows "2.2".
        Gammas = monitor_.AvailableGammas
            .Select((x) => new GammaItem(x, x < 0 ? "Paper" : x.ToString("F1")))
            .ToList();
    }

    private async Task RefreshMonitorData(bool update_undo_state)
    {
        try
        {
            // The flag covers the whole dispatched refresh, so the Current* assignments inside do
            // not write back. The finally block clears it even when the refresh throws.
            disable_apply_to_monitor_ = true;
            await dispatcher_.DispatchAsync(() => RefreshMonitorDataInternal(update_undo_state));
        }
        finally
        {
            disable_apply_to_monitor_ = false;
        }
        // CanReset depends on CurrentColorMode, which the refresh may have changed.
        ResetCommand.NotifyCanExecuteChanged();
    }

    private void RefreshMonitorDataInternal(bool update_undo_state)
    {
        if (monitor_ == null) return;
        IsAevEnabled = monitor_.AutoEcoView;
        var current_color_mode = monitor_.FineContrast;
        // Null when the monitor's mode is not in ColorModes.
        CurrentColorMode = ColorModes.FirstOrDefault((x) => x.Mode == current_color_mode);
        // Brightness is editable only while AutoEcoView is Off.
        BrightnessAdjustable = IsAevEnabled == Condition.Off && monitor_.IsColorParamAdjustable(current_color_mode, ColorParams.Brightness);
        if (BrightnessAdjustable)
        {
            // The monitor gives a fraction; for example 0.755 × 100 = 75.5, which floors to 75.
            CurrentBrightness = (uint)Math.Floor(monitor_.BrightnessPercentage * 100);
        }
        else
        {
            CurrentBrightness = 0;
        }
        ColorTemperatureAdjustable = monitor_.IsColorParamAdjustable(current_color_mode, ColorParams.ColorTemperature);
        if (ColorTemperatureAdjustable)
        {
            var color_temperature = monitor_.ColorTemperature;
            // Exact match only; a temperature missing from the filtered list leaves the selection
            // null.
            CurrentColorTemperature = ColorTemperatures.FirstOrDefault((x) => x.ColorTemperature == color_temperature);
        }
        else
        {
            CurrentColorTemperature = null;
        }
        GammaAdjustable = monitor_.IsColorParamAdjustable(current_color_mode, ColorParams.Gamma);
        if (GammaAdjustable)
        {
            var gamma = monitor_.Gamma;
            CurrentGamma = Gammas.FirstOrDefault((x) => x.Gamma == gamma);
        }
        else
        {
            CurrentGamma = null;
        }
        GainAdjustable = monitor_.IsColorParamAdjustable(current_color_mode, ColorParams.Gain);
        if (GainAdjustable)
        {
            GainData.GainRange = monitor_.GainRange;
            GainData.CurrentGain = monitor_.Gain;
            // Numeric gain editing also depends on the range the monitor reports.
            GainNumericAdjustable = GainData?.IsAdjustableRange ?? false;
        }
        else
        {
            // アプリ側に「Gain」のサポートが必要な場合のために値を 0 にセットしておく
            GainData.CurrentGain = new(0, 0, 0);
            GainNumericAdjustable = false;
        }
        if (update_undo_state)
        {
            // Brightness is stored as null when it cannot be adjusted, so Undo will not write it.
            undo_state_ = new State
            (
                CurrentColorMode?.Mode,
                BrightnessAdjustable ? CurrentBrightness : null,
                CurrentColorTemperature?.ColorTemperature,
                CurrentGamma?.Gamma,
                GainData?.CurrentGain
            );
            UndoCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// 現在の設定をモニタに保存します。
    /// </summary>
    /// <returns></returns>
    private async Task Save()
    {
        if (IsUsbAvailable && HasChanges())
        {
            await HandleCommunicationErrorAsync(() => monitor_?.Save(SaveParameter.ColorAndSETUP));
        }
    }

    /// <summary>
    /// 指定された値をモニタに反映します。
    /// </summary>
    /// <param name="values"></param>
    /// <returns></returns>
    private async Task ApplyStateToMonitor(State values)
    {
        // Only non-null fields are written. The colour mode goes first, followed by a 250 ms pause
        // before the other settings are sent.
        if (disable_apply_to_monitor_ || monitor_ == null || !IsUsbAvailable) return;
        await HandleCommunicationErrorAsync(async () =>
        {
            if (values.ColorMode != null)
            {
                monitor_.FineContrast = values.ColorMode.Value;
                await Task.Delay(250);
            }
            if (values.Brightness != null) monitor_.BrightnessPercentage = values.Brightness.Value / 100d;
            if (values.ColorTemperature != null) monitor_.ColorTemperature = values.ColorTemperature.Value;
            if (values.Gamma != null) monitor_.Gamma = values.Gamma.Value;
            // 「ユーザー補正」以外の時にGainを適用すると、それまでのユーザー補正がリセットされてしまうの 
            if (values.ColorTemperature is 0 && values.Gain != null) monitor_.Gain = values.Gain;
        });
        // HasChanges compares against the snapshot, so Undo's availability is rechecked after
        // every write.
        UndoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// 指定された色モードをモニタに反映してモニタの状態を更新します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private async Task ApplyColorMode(ColorModeItem? value)
    {
        if (disable_apply_to_monitor_ || value == null) return;
        await Save();     // <- 色モードを切り替える前に保存する
        // CurrentColorMode already equals value when this comes from the change handler. The true
        // refresh makes the new mode's values the undo baseline.
        await ApplyStateToMonitor(new(CurrentColorMode?.Mode, null, null, null, null));
        await RefreshMonitorData(true);
    }

    /// <summary>
    /// 指定されたBrightnessをモニタに反映します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private async Task ApplyBrightness(uint value)
    {
        if (disable_apply_to_monitor_ || !BrightnessAdjustable) return;
        // Sends CurrentBrightness, which is the same value the handler passed in.
        await ApplyStateToMonitor(new(null, CurrentBrightness, null, null, null));
    }

    /// <summary>
    /// 指定されたColor Temperatureのモニタに反映して、Gainの情報を更新します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private async Task ApplyColorTemperature(ColorTemperatureItem? value)
    {
        if (disable_apply_to_monitor_ || !ColorTemperatureAdjustable || value == null) return;
        await ApplyStateToMonitor(new(null, null, CurrentColorTemperature?.ColorTemperature, null, null));
        // Changing the temperature changes the monitor's gain. The new gain is read back off the
        // UI thread and then assigned to GainData on the dispatcher.
        await HandleCommunicationErrorAsync(() =>
        {
            var gain = monitor_?.Gain;
            dispatcher_.Dispatch(() =>
            {
                GainData.CurrentGain = gain;
                GainNumericAdjustable = GainData.IsAdjustableRange;
            });
        });
    }

    /// <summary>
    /// 指定されたGammaをモニタに反映します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private async Task ApplyGamma(GammaItem? value)
    {
        if (disable_apply_to_monitor_ || !GammaAdjustable || value == null) return;
        await ApplyStateToMonitor(new(null, null, null, CurrentGamma?.Gamma, null));
    }

    /// <summary>
    /// 指定されたGainの値をモニタに反映します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private async Task ApplyGain(Gain value)
    {
        if (disable_apply_to_monitor_ || !GainAdjustable || value == null) return;
        // The flag is raised so that selecting the 0 temperature entry does not trigger its own
        // separate write. The single write below then sends temperature 0 together with
        // GainData.CurrentGain, which meets ApplyStateToMonitor's condition for applying gain.
        disable_apply_to_monitor_ = true;
        CurrentColorTemperature = ColorTemperatures.FirstOrDefault((x) => x.ColorTemperature == 0);
        GainNumericAdjustable = GainData.IsAdjustableRange;
        disable_apply_to_monitor_ = false;
        await ApplyStateToMonitor(new(null, null, CurrentColorTemperature?.ColorTemperature, null, GainData.CurrentGain));
    }

    /// <summary>
    /// ホワイトパッチの表示有無に応じてメインウィンドウの最前面表示を切り替えます。
    /// </summary>
    private void SetFrontMostStatus()
    {
        // The main window stays front-most only while at least one patch window is open.
        var is_show_white_patch = white_patch_windows_.Any();
        window_service_.SetMainWindowFrontMost(is_show_white_patch);
    }

    /// <summary>
    /// Both overloads run the action on the thread pool. Only EmcException is caught, which marks
    /// USB as unavailable and logs it; other exceptions reach the caller.
    /// </summary>
    private async Task HandleCommunicationErrorAsync(Action action)
    {
        try
        {
            await Task.Run(() => action());
        }
        catch (EmcException e)
        {
            IsUsbAvailable = false;
            logger_.Error(e);
        }
    }

    /// <summary>
    /// Async variant, used when the action itself awaits, as in ApplyStateToMonitor's delay.
    /// </summary>
    private async Task HandleCommunicationErrorAsync(Func<Task> action)
    {
        try
        {
            await Task.Run(async () => await action());
        }
        catch (EmcException e)
        {
            IsUsbAvailable = false;
            logger_.Error(e);
        }
    }

    [ObservableProperty]
    private List<ColorModeItem> colorModes = [];

    [ObservableProperty]
    private List<ColorTemperatureItem> colorTemperatures = [];

    [ObservableProperty]
    private List<GammaItem> gammas = [];

    [ObservableProperty]
    private GainObject gainData = new();

    /// <summary>
    /// Generated property-changed hooks; they are async void, so their awaits finish after the
    /// setter has returned.
    /// </summary>
    async partial void OnCurrentColorModeChanged(ColorModeItem? value)
    {
        await ApplyColorMode(value);
    }

    async partial void OnCurrentBrightnessChanged(uint value)
    {
        await ApplyBrightness(value);
    }

    async partial void OnCurrentColorTemperatureChanged(ColorTemperatureItem? value)
    {
        await ApplyColorTemperature(value);
    }

    async partial void OnCurrentGammaChanged(GammaItem? value)
    {
        await ApplyGamma(value);
    }

    public record ColorModeItem(FineContrast Mode, string DisplayText);

    public record ColorTemperatureItem(uint ColorTemperature, string DisplayText);

    public record GammaItem(double Gamma, string DisplayText);

    /// <summary>
    /// A null field means leave that setting unchanged on the monitor.
    /// </summary>
    private record State(FineContrast? ColorMode, uint? Brightness, uint? ColorTemperature, double? Gamma, Gain? Gain);

    private static NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();
}
