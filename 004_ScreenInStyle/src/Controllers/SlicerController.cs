/*
 * Shows a layout preview on each monitor while a window is dragged and, on release, places the
 * window into the slice under the cursor. Init and UnInit, guarded by a lock and a flag, attach
 * and detach the monitor, window-drag and desktop-preference handlers. Configuration and monitor
 * changes are marshalled to the WPF dispatcher, where UpdateConfigurations rebuilds the layout
 * list and one SlicerScreen per matched display, keyed by device name. A drag runs from
 * OnWindowDragStarted through repeated OnWindowDragging calls to OnWindowDragEnded, sharing
 * operationWindow, dragStarted and enabledByMouseSubButton. Preview and placement happen only
 * while Shift is held or the mouse sub-button toggle is on.
 */
using log4net;
using Microsoft.Win32;
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.Common;
using ScreenInStyle.Models.MousePointerUtility;
using ScreenInStyle.Models.Settings;
using ScreenInStyle.Models.Slicer;
using ScreenInStyle.Views.Slicer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using ScreenInStyleCommon.Common;

namespace ScreenInStyle.Controllers
{
    public class SlicerController
    {
        /// <summary>
        /// Window being dragged; null when no drag is active or the dragged window was rejected as
        /// not placeable or being resized.
        /// </summary>
        private Window? operationWindow;
        private SlicerConfig configurations;
        private IEnumerable<ILayout> presets;
        private ILog logger;
        private MonitorController monitorController;
        private ISuppressChecker suppressChecker;
        private bool isInitialized = false;
        private MousePointer mp;
        private bool enabledByMouseSubButton = false;
        /// <summary>
        /// Dispatcher of the thread that raised the first drag start; mouse-hook handlers post
        /// their preview updates to it, so nothing runs from them until a drag has started once.
        /// </summary>
        private Dispatcher? eventDispatcher = null;
        private bool dragStarted = false;

        /// <summary>
        /// Static, so every controller instance shares the same screen lookup.
        /// </summary>
        private static IScreenInformation screenInformation = new ScreenInformation();

        private readonly List<ILayout> _Layouts = new List<ILayout>();
        /// <summary>
        /// Each access wraps the live list, so callers see the rebuild done in
        /// UpdateConfigurations.
        /// </summary>
        public IReadOnlyList<ILayout> Layouts => _Layouts.AsReadOnly();

        private readonly object initializeLock = new object();
        /// <summary>
        /// One entry per display device name; a display without a matching configuration and layout
        /// has no entry, and cursor lookups on it return null.
        /// </summary>
        private readonly Dictionary<string, SlicerScreen> screens = new Dictionary<string, SlicerScreen>();

        public SlicerController()
        {

        }

        /// <summary>
        /// Time of the last accepted sub-button click, used for the 250 ms debounce in
        /// Mp_SubButtonClick.
        /// </summary>
        private DateTime lastSubButtonClicked = DateTime.MinValue;

        /// <summary>
        /// Stores the dependencies and builds the layout list as presets followed by custom
        /// layouts; when disabled it returns before Init, so no drag or monitor events are hooked.
        /// Within this class the screens dictionary is filled only by UpdateConfigurations.
        /// </summary>
        public void start(SlicerConfig configs, IEnumerable<ILayout> presets, MonitorController monitorController, ISuppressChecker suppressChecker, ILog logger)
        {
            this.logger = logger;

            logger.Info("Start");

            this.configurations = configs;
            // The handler is attached before the enabled check, so toggling IsEnabled later can
            // still run Init or UnInit.
            // A change loaded on the server poll thread is applied on the WPF dispatcher too.
            configurations.ConfigurationChanged += (object o, EventArgs e) =>
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(UpdateConfigurations));
            };
            this.presets = presets;
            _Layouts.AddRange(presets);
            _Layouts.AddRange(configs.CustomLayout);

            this.monitorController = monitorController;
            this.suppressChecker = suppressChecker;
            if (!configurations.IsEnabled)
            {
                return;
            }

            Init();
        }

        private void Init()
        {

            // The flag under the lock makes Init idempotent, so UpdateConfigurations can call it
            // on every change without subscribing handlers twice.
            lock (initializeLock)
            {
                if (isInitialized)
                {
                    return;
                }
                isInitialized = true;

                // A new MousePointer is created per Init; drag handlers subscribe its events only
                // while a drag is active.
                mp = new MousePointer();

                monitorController.MonitorChanged += OnMonitorChanged;

                WinWindowEventManager.Logger = logger;
                WinWindowEventManager.WindowDragStarted += OnWindowDragStarted;
                WinWindowEventManager.WindowDragEnded += OnWindowDragEnded;



                var screen = Screen.PrimaryScreen.WorkingArea;

                SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            }
            logger.Info("Initialized");
        }



        private void UnInit()
        {
            lock (initializeLock)
            {
                if (!isInitialized)
                {
                    return;
                }

                // Cleared first so a later Init can subscribe again.
                isInitialized = false;

                monitorController.MonitorChanged -= OnMonitorChanged;

                WinWindowEventManager.WindowDragStarted -= OnWindowDragStarted;
                WinWindowEventManager.WindowDragEnded -= OnWindowDragEnded;
                SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

                // Closes every preview overlay and empties the dictionary, so a disabled slicer
                // shows nothing.
                TerminateAllScreens();
            }

            logger.Info("Uninitialized");
        }
        private void InitScreen(Screen screen, ILayout layout)
        {

            try
            {
                var overlay = new OverlayWindow(
                    new OverlayOptions()
                    {
                        CloseOnClick = false,
                        Topmost = true
                    }
                );
                // Replaces any existing entry for the same device name.
                screens[screen.DeviceName] = new SlicerScreen(screen, layout, overlay, true);
                logger.Info($"Monitor init, Screen={screen.WorkingArea}, Layout={layout.Id}");

            }
            catch (ArgumentOutOfRangeException e)
            {
                // On this exception the screen is left without an entry and gets no preview or
                // placement.
                logger.Info($"InitScreen exception Screen={screen.WorkingArea} ex={e}");
            }
        }

        private void OnMonitorChanged(object sender, EventArgs e)
        {
            logger.Info($"Monitor changed");

            // Posted to the WPF dispatcher, since this event may not arrive on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(UpdateConfigurations));
        }

        private void UpdateConfigurations()
        {
            logger.Info($"Configuration updated");

            // Disabling tears everything down and skips the layout rebuild.
            if (!configurations.IsEnabled)
            {
                UnInit();
                return;
            }

            // Rebuilt in the same order as in start: presets first, then custom layouts.
            _Layouts.Clear();
            _Layouts.AddRange(presets);
            _Layouts.AddRange(configurations.CustomLayout);

            Init();

            // Clearing before rebuilding matters: InitializeAllScreens skips device names already
            // in the dictionary, so without this step existing screens would keep their old
            // layouts.
            TerminateAllScreens();
            InitializeAllScreens();
        }

        private void InitializeAllScreens()
        {
            // Monitors with and without full info are both searched, matched to a display by VGA
            // device name.
            var monitors = new   List<Models.Monitor>(App.appController.monitorController.monitors.Values);
            monitors.AddRange(App.appController.monitorController.lackInfoMonitors.Values);

            foreach (Screen scr in screenInformation.AllScreens())
            {
                if (!screens.ContainsKey(scr.DeviceName))
                {
                    var targetMonitors = monitors.Where(m => m.vgaDeviceName == scr.DeviceName);

                    if (targetMonitors.Count() == 0)
                    {
                        continue;
                    }


                    // Among configuration items applicable to any matched monitor, the one with
                    // the highest Type wins; for items with Types 0 and 2, the Type 2 item is
                    // used.
                    var ordered = configurations.Items
                        .Where(c => targetMonitors.Any(m => c.IsApplicableFor(m.product, m.serial)))
                        .OrderByDescending(c => c.Type);

                    if (ordered.Count() > 0)
                    {
                        var targetConfig = ordered.First();
                        // A configuration whose LayoutId matches no known layout leaves the screen
                        // without an entry.
                        var targetLayout = _Layouts.Where(p => p.Id == targetConfig.LayoutId).FirstOrDefault();
                        if (targetLayout != null)
                        {
                            InitScreen(scr, targetLayout);
                        }
                    }


                }
            }
        }

        private void TerminateAllScreens()
        {

            foreach (var slicerScreen in screens.Values)
            {
                slicerScreen.ClosePreview();
            }

            screens.Clear();

        }


        private void OnWindowDragStarted(object sender, WindowEventArgs e)
        {
            if (eventDispatcher == null)
            {
                eventDispatcher = Dispatcher.CurrentDispatcher;
            }

            // A suppressed drag returns before dragStarted is set, so the whole drag shows no
            // preview and places nothing.
            if (suppressChecker.Suppressed)
            {
                return;
            }

            Window targetWindow = new Window(e.TargetHwnd);


            // Windows that cannot be placed, or drags where the cursor shows a resize shape, are
            // ignored for this drag.
            if (!targetWindow.IsPlaceable || SystemUtils.IsCursorTypeResizing())
            {
                logger.Debug("Window is not interactible or resizing");
                operationWindow = null;
                return;
            }

            operationWindow = targetWindow;

            dragStarted = true;

            // Mouse-hook handlers are attached per drag and detached in OnWindowDragEnded.
            if (configurations.IsRightClickControlEnabled)
            {
                mp.MouseMove += Mp_MouseMove;
                mp.SubButtonClick += Mp_SubButtonClick;
            }

            // Each window move during the drag refreshes the preview.
            WinWindowEventManager.WindowMoved += OnWindowDragging;
        }

        private void Mp_SubButtonClick(object? sender, bool e)
        {
            // Clicks within 250 ms of the last accepted one are dropped; with clicks at 0, 100 and
            // 300 ms, the first turns the toggle on, the second is ignored and the third turns it
            // off.
            if ((DateTime.Now - lastSubButtonClicked) < TimeSpan.FromMilliseconds(250))
            {
                return;
            }
            lastSubButtonClicked = DateTime.Now;
            enabledByMouseSubButton = !enabledByMouseSubButton;



            WindowEventArgs newEventArgs = new WindowEventArgs(operationWindow?.Handle ?? IntPtr.Zero);

            // Runs the preview update on the captured dispatcher at the highest priority so the
            // toggle shows at once.
            eventDispatcher?.InvokeAsync(() =>
            {
                OnWindowDragging(sender, newEventArgs);
            }, DispatcherPriority.Send);
        }

        private void Mp_MouseMove(object? sender, System.Drawing.Point e)
        {
            // Refreshes the preview on pointer movement as well as window moves, so the highlight
            // follows the cursor.
            WindowEventArgs newEventArgs = new WindowEventArgs(operationWindow?.Handle ?? IntPtr.Zero);

            eventDispatcher?.InvokeAsync(() =>
            {
                OnWindowDragging(sender, newEventArgs);
            }, DispatcherPriority.Send);
        }

        private void OnWindowDragEnded(object sender, WindowEventArgs e)
        {
            // Unsubscribed first so no preview update runs after placement.
            WinWindowEventManager.WindowMoved -= OnWindowDragging;
            if (configurations.IsRightClickControlEnabled)
            {
                mp.MouseMove -= Mp_MouseMove;
                mp.SubButtonClick -= Mp_SubButtonClick;
            }

            // ウィンドウ操作が終わったときの処理

            bool isEnabled = true;

            if (suppressChecker.Suppressed)
            {
                isEnabled = false;
            }

            // Also false when operationWindow is null, such as after a rejected drag start.
            if ((operationWindow?.IsPlaceable) != true)
            {
                isEnabled = false;
            }




            System.Drawing.Point cursorPoint = System.Windows.Forms.Control.MousePosition;

            var targetScreen = GetTargetSlicerScreen(cursorPoint);

            // Only the screen under the cursor is hidden here; the others were hidden by the last
            // preview update.
            targetScreen?.HidePreview();

            // Placement needs the Shift or sub-button condition and a placeable, unsuppressed
            // window.
            if (IsPlacementEnabled() & isEnabled)
            {
                targetScreen?.PlaceWindow(cursorPoint, operationWindow);
            }




            // Reset so the next drag starts with the toggle off and no window.
            dragStarted = false;
            enabledByMouseSubButton = false;
            operationWindow = null;
        }


        private void OnWindowDragging(object sender, WindowEventArgs e)
        {
            if (suppressChecker.Suppressed)
            {
                return;
            }

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (IsPlacementEnabled())
            {
                System.Drawing.Point cursorPoint = System.Windows.Forms.Control.MousePosition;

                var targetScreen = GetTargetSlicerScreen(cursorPoint);

                // Highlights the slice under the cursor on its screen, shows that preview and
                // hides every other screen's.
                targetScreen?.UpdatePreviewHighlight(cursorPoint);
                targetScreen?.ShowPreview();

                HidePreview(targetScreen);
            }
            else
            {
                // With no excludes the filter passes every screen, so every preview is hidden.
                HidePreview();
            }
        }


        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only desktop changes, such as work-area updates, make each screen reload its
            // geometry.
            if (e.Category == UserPreferenceCategory.Desktop)
            {
                foreach (var slicerScreen in screens.Values)
                {
                    slicerScreen.RefreshUsingLatestScreenInfo();
                }
            }
        }


        private SlicerScreen? GetTargetSlicerScreen(System.Drawing.Point cursorPoint)
        {
            // Looks up the display containing the cursor and returns null when no SlicerScreen
            // exists for it.
            var screen = screenInformation.FromPoint(cursorPoint).DeviceName;

            if (!screens.ContainsKey(screen))
            {
                return null;
            }

            return screens[screen];

        }

        private bool IsPlacementEnabled()
        {
            // True only during an accepted drag, and then only while the sub-button toggle is on
            // or Shift is held.
            return (dragStarted && (enabledByMouseSubButton || (Control.ModifierKeys & Keys.Shift) == Keys.Shift));
        }

        private void HidePreview(params SlicerScreen?[] excludes)
        {
            // Screens are compared by device name; a null exclude matches nothing, so when the
            // cursor is over an unmanaged display every preview is hidden.
            foreach (var s in screens.Values.Where(x => excludes.All(y => x.Screen.DeviceName != y?.Screen.DeviceName)))
            {
                s.HidePreview();
            }
        }
    }
}
