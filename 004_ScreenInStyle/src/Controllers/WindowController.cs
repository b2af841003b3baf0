using ScreenInStyle.Models;
using ScreenInStyle.ViewModels;
using ScreenInStyle.Views;
using System.Collections.Generic;
using System.Windows;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Owns the main window and shows one of its pages at a time.
    /// </summary>
    public class WindowController
    {
        public enum WindowType
        {
            Home,
            MultiMonitorSync,
            MyColorSetting,
            AutoColorMode,
            Circadian,
            Slicer,
            Hotkey,
            HotkeyMultiWindowLayoutSelect,
            HotkeyMultiWindowLayout,
            Power,
            ServerSettings,
            WindowsGuide,
            Version,
            ColorAdjust,
            VolumeAndEco,
            MousePointerUtility,
        }

        private MainWindow _mainWindow;
        private WindowType _windowType;
        // Read by the background loop, so kept apart from the window object.
        private volatile bool _isMainWindowVisible;

        public MainWindow mainWindow { get { return _mainWindow; } }

        /// <summary>
        /// The hotkey action being edited across the Hotkey and multi-window layout pages.
        /// </summary>
        public HotkeyAction temporaryAction { get; set; }

        /// <summary>
        /// The layout chosen on the layout selection page.
        /// </summary>
        public LayoutItem temporaryLayoutItem { get; set; }

        public WindowController()
        {
            _windowType = WindowType.Home;
        }

        public void showMainWindow()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (_mainWindow == null)
                {
                    _mainWindow = new MainWindow();
                    switchPage(WindowType.Home, false);
                }
                _mainWindow.Show();
                if (_mainWindow.WindowState == WindowState.Minimized)
                {
                    _mainWindow.WindowState = WindowState.Normal;
                }
                _mainWindow.Activate();
                _isMainWindowVisible = true;
            });
        }

        public void closeMainWindow()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => _mainWindow?.Close());
        }

        public void onClosedMainWindow()
        {
            _isMainWindowVisible = false;
            _mainWindow = null;
            _windowType = WindowType.Home;
            temporaryAction = null;
            temporaryLayoutItem = null;
        }

        public bool isMainWindowVisible()
        {
            return _isMainWindowVisible;
        }

        public bool isHome()
        {
            return _windowType == WindowType.Home;
        }

        public bool isCircadian()
        {
            return _isMainWindowVisible && _windowType == WindowType.Circadian;
        }

        /// <summary>
        /// True while a page that changes settings or monitors is open.
        /// </summary>
        public bool isSetting()
        {
            return _isMainWindowVisible
                && _windowType != WindowType.Home
                && _windowType != WindowType.Version
                && _windowType != WindowType.WindowsGuide;
        }

        /// <summary>
        /// Shows the page of windowType and hides the others; the pages load and save their
        /// settings as they are shown and hidden. isBack: a settings page was closed (OK or
        /// cancel); then, as on any return home, the hotkey being edited is dropped.
        /// </summary>
        public void switchPage(WindowType windowType, bool isBack)
        {
            App.appController.logController.logger.Debug("switchPage: " + windowType.ToString());
            if (isBack || windowType == WindowType.Home)
            {
                temporaryAction = null;
                temporaryLayoutItem = null;
            }
            // The home page slides in, except when coming back from the version page.
            if (windowType == WindowType.Home && _windowType == WindowType.Version)
            {
                _mainWindow.homePage.DisableAnimationOnce();
            }
            _windowType = windowType;

            var pages = new Dictionary<WindowType, UIElement>
            {
                { WindowType.Home, _mainWindow.homePage },
                { WindowType.MultiMonitorSync, _mainWindow.multiMonitorSyncPage },
                { WindowType.MyColorSetting, _mainWindow.myColorSettingPage },
                { WindowType.AutoColorMode, _mainWindow.autoColorModePage },
                { WindowType.Circadian, _mainWindow.circadianPage },
                { WindowType.Slicer, _mainWindow.slicerPage },
                { WindowType.Hotkey, _mainWindow.hotkeyPage },
                { WindowType.HotkeyMultiWindowLayoutSelect, _mainWindow.multiWindowLayoutSelectPage },
                { WindowType.HotkeyMultiWindowLayout, _mainWindow.multiWindowLayoutPage },
                { WindowType.Power, _mainWindow.powerPage },
                { WindowType.ServerSettings, _mainWindow.serverSettingsPage },
                { WindowType.WindowsGuide, _mainWindow.windowsGuidePage },
                { WindowType.Version, _mainWindow.versionPage },
                { WindowType.ColorAdjust, _mainWindow.colorAdjustPage },
                { WindowType.VolumeAndEco, _mainWindow.volumeAndEcoPage },
                { WindowType.MousePointerUtility, _mainWindow.mousePointerUtilityPage },
            };

            // The page left is hidden first, so it finishes before the next one starts.
            foreach (var page in pages)
            {
                if (page.Key != windowType)
                {
                    page.Value.Visibility = Visibility.Collapsed;
                }
            }
            pages[windowType].Visibility = Visibility.Visible;
            _mainWindow.title.update(windowType);
        }
    }
}
