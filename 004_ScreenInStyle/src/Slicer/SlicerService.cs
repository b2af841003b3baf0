/*
 * Runs the window-slicing feature. Start always subscribes to settings changes, and when the
 * feature is enabled, Initialize wires the drag, move, drag-end and throttled right-click events
 * and builds one SlicerScreen per screen of each monitor that has a matching layout. During a
 * drag, holding Shift or toggling with a right click shows the preview on the screen under the
 * cursor. Releasing the drag places the window into the region hit at the cursor. A settings
 * change tears everything down and rebuilds it, while a monitor change rebuilds only the screens.
 */
using System.Drawing;
using Point = System.Drawing.Point;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Slicer.Setting;
using ScreenInStyle.Slicer.Views;
using IMonitorService = ScreenInStyle.MonitorManagement.IMonitorService;

namespace ScreenInStyle.Slicer;

/// <summary>
/// WindowSlicer 機能のサービス
/// </summary>
internal class SlicerService(
    ISlicerEventObserver event_observer,
    IMonitorService monitor_service,
    ISlicerPreviewScreenFactory preview_factory,
    ISuppressChecker suppress_checker,
    IAppCapabilityService app_capability,
    IAppSettingsService settings_service) :
    IScreenInStyleFunctionService
{
    /// <summary>
    /// サービスを開始する
    /// </summary>
    public void Start()
    {
        // 設定が有効
        if (settings_service_.Settings.Slicer.Enabled)
        {
            // Event hooks go into events_disposables_, which Uninitialize clears. The settings
            // subscription below goes into disposables_, which only Stop clears, so settings keep
            // being watched while the feature is disabled.
            Initialize();
        }

        // 設定が更新された
        Observable.FromEventPattern(h => settings_service_.Settings.Slicer.SettingChanged += h, h => settings_service_.Settings.Slicer.SettingChanged -= h)
            .Subscribe(_ => ApplyNewSettings())
            .AddTo(disposables_);
    }

    /// <summary>
    /// サービスを停止する
    /// </summary>
    public void Stop()
    {
        // Hooks and screens are torn down first; clearing disposables_ then ends the settings
        // subscription, so later setting changes no longer restart the feature.
        Uninitialize();
        disposables_.Clear();
    }

    #region Initialize/Uninitialize

    private void Initialize()
    {
        lock (initialize_locker_)
        {
            if (initialized)
            {
                return;
            }
            // The flag is set inside the lock before any wiring, so a second call returns
            // immediately.
            initialized = true;

            //画面が更新された。
            monitor_service_.ScreensChangedAsObservable().Subscribe(_ => RefreshScreen()).AddTo(events_disposables_);

            // ウィンドウドラッグを開始した
            Observable.FromEventPattern<WindowDragStartedEventArgs>(h => event_observer_.WindowDragStarted += h, h => event_observer_.WindowDragStarted -= h)
                .Subscribe(e => OnWindowDragStarted(e.Sender, e.EventArgs))
                .AddTo(events_disposables_);

            // ウィンドウが移動した
            Observable.FromEventPattern<WindowMovedEventArgs>(h => event_observer_.WindowMoved += h, h => event_observer_.WindowMoved -= h)
                .Subscribe(e => OnWindowDragging(e.Sender, e.EventArgs))
                .AddTo(events_disposables_);

            // ウィンドウドラッグを終了した
            Observable.FromEventPattern<WindowDragEndedEventArgs>(h => event_observer_.WindowDragEnded += h, h => event_observer_.WindowDragEnded -= h)
                .Subscribe(e => OnWindowDragEnded(e.Sender, e.EventArgs))
                .AddTo(events_disposables_);

            // マウスの右クリックを、ダブルクリック阻止時間(250ms間隔)の間引きをして観測
            Observable.FromEventPattern(h => event_observer_.RightMouseDown += h, h => event_observer_.RightMouseDown -= h)
                .ThrottleFirst(TimeSpan.FromMilliseconds(250))
                .Subscribe(e => OnRightMouseDown(e.Sender, EventArgs.Empty))
                .AddTo(events_disposables_);

            //イベントのトリガーを有効化する
            event_observer_.RegisterAll();

            InitializeAllScreens();

            event_observer_.RequestPermission();
        }
        // Only reached when initialization actually ran, because the early return above leaves the
        // method.
        logger_.Info("Initialized");
    }

    private void Uninitialize()
    {
        lock (initialize_locker_)
        {
            if (!initialized)
            {
                return;
            }
            initialized = false;

            // Subscriptions are disposed before the observer is unregistered, and previews are
            // destroyed last.
            events_disposables_.Clear();
            event_observer_.UnregisterAll();

            TerminateAllScreens();
        }
        logger_.Info("Uninitialized");
    }

    private void InitializeAllScreens()
    {
        lock (screens_locker_)
        {
            // 既存モニターごとにスクリーンを初期化する
            var monitors = monitor_service_.AllMonitors;
            var settings = settings_service_.Settings.Slicer.LayoutSettings;
            foreach (var monitor in monitors)
            {
                // 対応スクリーンなし
                if (monitor.AssociatedScreens.Count == 0)
                {
                    continue;
                }

                // 対象モニター向けの設定から、実行優先度が最も高い設定を探す
                var setting = settings
                    .Where(x => x.IsApplicableFor(monitor))
                    .OrderByDescending(x => x.Type)
                    .FirstOrDefault();
                // Among applicable settings, the one with the highest Type wins; a monitor with no
                // applicable setting gets no slicer screen.
                if (setting == null)
                {
                    continue;
                }

                // 設定されたレイアウトクラスを探す
                var layout = app_capability_service_.SlicerLayoutCandidates
                    .Concat(settings_service_.Settings.Slicer.CustomLayouts)
                    .FirstOrDefault(x => x.Id == setting.LayoutId);
                // Capability candidates are searched before custom layouts, so on an id clash the
                // candidate wins; an unknown id skips the monitor.
                if (layout == null)
                {
                    continue;
                }

                // レイアウトクラスでスクリーンを初期化する
                monitor.AssociatedScreens.ForEach(screen => InitScreen(screen, layout));
            }
        }
    }

    private void InitScreen(Screen screen, ILayout layout)
    {
        var preview = preview_factory_.NewPreviewScreen(false);
        // Entries are keyed by screen identifier, so a later screen with the same identifier
        // overwrites the earlier entry.
        screens[screen.Identifier] = new(screen, layout, preview, true);
        preview.SetLayout(screens[screen.Identifier]);
        // Creates the preview view once here; later drags only show, hide or highlight it.
        screens[screen.Identifier].PreparePreview();
        logger_.Info($"Monitor init, Screen: {screen.WorkingArea}, Layout: {layout.Id}");
    }

    private void TerminateAllScreens()
    {
        lock (screens_locker_)
        {
            foreach (var screen in screens.Values)
            {
                screen.DestroyPreview();
            }
            screens.Clear();
        }

    }

    #endregion

    #region Setting

    private void ApplyNewSettings()
    {
        logger_.Info("Setting updated");
        // Uninitialize always runs first, so any slicer setting change rebuilds hooks and screens
        // even when Enabled is unchanged.
        Uninitialize();

        // 設定が有効
        if (settings_service_.Settings.Slicer.Enabled)
        {
            Initialize();
        }
    }

    #endregion

    //モニターの構成が変更されたをスクリーンを再構成する
    private void RefreshScreen()
    {
        logger_.Info("Refresh slicer screens");
        TerminateAllScreens();
        InitializeAllScreens();
    }

    private object initialize_locker_ = new object();
    private readonly CompositeDisposable disposables_ = [];
    private readonly CompositeDisposable events_disposables_ = [];

    private object screens_locker_ = new object();
    private readonly Dictionary<string, SlicerScreen> screens = [];
    private bool initialized = false;
    /// <summary>
    /// enable_by_mouse_ is the right-click toggle; dragging_window_ records whether a placeable
    /// window is being dragged.
    /// </summary>
    private bool enable_by_mouse_;
    private bool dragging_window_;

    private readonly ISlicerEventObserver event_observer_ = event_observer;
    private readonly IMonitorService monitor_service_ = monitor_service;
    private readonly ISlicerPreviewScreenFactory preview_factory_ = preview_factory;
    private readonly ISuppressChecker suppress_checker_ = suppress_checker;
    private readonly IAppCapabilityService app_capability_service_ = app_capability;
    private readonly IAppSettingsService settings_service_ = settings_service;
    private static readonly NLog.ILogger logger_ = NLog.LogManager.GetCurrentClassLogger();

    #region ISlicerEventObserver event witeners

    /// <summary>
    /// タイトルバードラッグ開始ハンドラ
    /// </summary>
    /// <param name="arg">通知オブジェクト（Window）</param>
    void OnWindowDragStarted(object? sender, WindowDragStartedEventArgs arg)
    {
        // Each handler returns without touching any state while suppressed.
        if (suppress_checker_.Suppressed)
        {
            return;
        }

        // マウス右クリックによる明示的な表示を解除
        enable_by_mouse_ = false;

        // For a non-placeable window the flag stays false, so a right click during its drag does
        // not redraw the preview.
        dragging_window_ = arg.Window.Placeable;
    }

    /// <summary>
    /// ウインドウドラッグ（移動）中ハンドラ
    /// </summary>
    /// <param name="sender">送信オブジェクト</param>
    /// <param name="arg">通知オブジェクト（Window, Position）</param>
    void OnWindowDragging(object? sender, WindowMovedEventArgs arg)
    {
        if (suppress_checker_.Suppressed)
        {
            return;
        }

        try
        {
            // Placeability is re-checked on every move: a placeable window refreshes the preview
            // and marks a drag, while any other window hides all previews.
            if (arg.Window.Placeable)
            {
                UpdatePreview();
                dragging_window_ = true;
            }
            else
            {
                HidePreview();
            }
        }
        catch (Exception ex)
        {
            // Failures are logged as warnings and not rethrown.
            logger_.Warn("Failed to update dragging state: " + ex.Message);
        }
    }

    /// <summary>
    /// ウィンドウドラッグ終了ハンドラ
    /// </summary>
    /// <param name="sender">送信オブジェクト</param>
    /// <param name="arg">未使用</param>
    void OnWindowDragEnded(object? sender, WindowDragEndedEventArgs arg)
    {
        if (suppress_checker_.Suppressed)
        {
            return;
        }

        dragging_window_ = false;

        try
        {
            var window = arg.Window;

            // Previews are hidden before placement, whether or not placement then happens.
            HidePreview();

            if (window.Placeable && IsPlacementEnabled())
            {
                // The cursor is read at release time, not taken from the last move event.
                var pt = event_observer_.GetMousePosition();
                // A cursor outside every working area yields null, and nothing is placed.
                GetTargetSlicerScreen(pt)?.PlaceWindow(new(pt.X, pt.Y), window);
            }
        }
        catch (Exception ex)
        {
            logger_.Warn("Failed to place the window: " + ex.Message);
        }

        // 表示状態を解除
        enable_by_mouse_ = false;
    }

    /// <summary>
    /// マウス右クリックハンドラ
    /// </summary>
    /// <param name="sender">送信オブジェクト</param>
    /// <param name="arg">未使用</param>
    void OnRightMouseDown(object? sender, EventArgs arg)
    {
        if (suppress_checker_.Suppressed)
        {
            return;
        }

        // Each accepted click flips the toggle (off, on, off) when the setting allows it; with the
        // setting off, the toggle is forced false. ThrottleFirst has already dropped clicks within
        // 250 ms of the last accepted one.
        var enable = settings_service_.Settings.Slicer.ActivateByMouseRightClick;

        // マウス右クリックの状態を更新
        enable_by_mouse_ = enable && !enable_by_mouse_;

        // otherwise, invalid command
        if (dragging_window_)
        {
            // Outside a drag, the toggle changes but nothing is redrawn until the next move.
            UpdatePreview();
        }
    }

    /// <summary>
    /// プレビュー表示を更新する
    /// </summary>
    void UpdatePreview()
    {
        if (IsPlacementEnabled())
        {
            var pt = event_observer_.GetMousePosition();
            var target = GetTargetSlicerScreen(pt);
            if (target != null)
            {
                target.UpdatePreviewHighlight(pt);
                // The highlight is set before the preview is shown; then every other screen's
                // preview is hidden, so only one preview is visible.
                target.ShowPreview();

                // 別スクリーンのプレビューを閉じる
                HidePreview(target);
            }
            else
            {
                HidePreview();
            }
        }
        else
        {
            // すべてのプレビューを閉じる
            HidePreview();
        }
    }

    /// <summary>
    /// インテリジェントスクリーンを探す
    /// </summary>
    /// <param name="cursorPoint">マウスカーソル座標(原点左上)</param>
    /// <returns>見つかった場合はインテリジェントスクリーン、それ以外は null</returns>
    SlicerScreen? GetTargetSlicerScreen(Point cursorPoint)
    {
        // Rectangle.Contains excludes the right and bottom edges: for an area at x 0 with width
        // 1920, x 1920 is outside. If working areas overlapped, the first match in dictionary
        // order would win.
        return screens.FirstOrDefault(s => s.Value.Screen.WorkingArea.Contains(new Point(cursorPoint.X, cursorPoint.Y))).Value;
    }

    /// <summary>
    /// Slicerscreen側のPlace処理が有効かどうかを返す
    /// </summary>
    /// <returns>SlicerScreen側のPlace処理が有効な場合、有効</returns>
    bool IsPlacementEnabled() => event_observer_.IsShiftKeyDown() || enable_by_mouse_;

    /// <summary>
    /// 指定されたスクリーン以外のプレビューを閉じる
    /// </summary>
    /// <param name="excludes">閉じないスクリーン</param>
    void HidePreview(params SlicerScreen?[] excludes)
    {
        // Screens are excluded by equal Bounds, not by reference. With no arguments, every preview
        // is hidden. A null exclude matches nothing, because a null Bounds never equals a real
        // one.
        foreach (var target in screens.Values
            .Where(x => excludes.All(y => x.Screen.Bounds != y?.Screen.Bounds)))
        {
            target.HidePreview();
        }
    }

    #endregion
}
