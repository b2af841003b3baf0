using ScreenInStyle.Controllers;
using ScreenInStyleCommon.Resources.Strings;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Titles
{
    /// <summary>
    /// メイン画面のタイトルバー。表示中の画面名、ホームへ戻るボタン、ヘルプ、閉じるボタン。
    /// WindowController.switchPage から update で表示中の画面を知らされる。
    /// </summary>
    public partial class Title : UserControl
    {
        private static readonly Dictionary<WindowController.WindowType, string> Titles = new Dictionary<WindowController.WindowType, string>
        {
            { WindowController.WindowType.Home, AppStrings.appName },
            { WindowController.WindowType.MultiMonitorSync, AppStrings.multiMonitorSync },
            { WindowController.WindowType.MyColorSetting, AppStrings.myColorSetting },
            { WindowController.WindowType.AutoColorMode, AppStrings.autoColorMode },
            { WindowController.WindowType.Circadian, AppStrings.circadian },
            { WindowController.WindowType.Slicer, AppStrings.screenLayout },
            { WindowController.WindowType.Hotkey, AppStrings.hotkey },
            { WindowController.WindowType.HotkeyMultiWindowLayoutSelect, AppStrings.hotkeyLayoutSelection },
            { WindowController.WindowType.HotkeyMultiWindowLayout, AppStrings.hotkeyPortSettings },
            { WindowController.WindowType.Power, AppStrings.power },
            { WindowController.WindowType.ServerSettings, AppStrings.serverSettings },
            { WindowController.WindowType.WindowsGuide, AppStrings.windowsGuide },
            { WindowController.WindowType.Version, AppStrings.version },
            { WindowController.WindowType.ColorAdjust, AppStrings.colorAdjust },
            { WindowController.WindowType.VolumeAndEco, AppStrings.audioEco },
            { WindowController.WindowType.MousePointerUtility, AppStrings.mpu },
        };

        private WindowController.WindowType _windowType = WindowController.WindowType.Home;

        public Title()
        {
            InitializeComponent();

            homeButton.Content = AppStrings.home;
            helpButton.Content = AppStrings.help;
            update(WindowController.WindowType.Home);
        }

        /// <summary>
        /// Shows the title of the page now displayed; Home is hidden on the home page, and Help is
        /// offered only when help.json has a link for the page.
        /// </summary>
        public void update(WindowController.WindowType windowType)
        {
            _windowType = windowType;
            titleLabel.Content = Titles.GetValueOrDefault(windowType, AppStrings.appName);
            homeButton.Visibility = windowType == WindowController.WindowType.Home ? Visibility.Collapsed : Visibility.Visible;
            helpButton.Visibility = App.appController.settingController.helpUrls.ContainsKey(windowType) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void homeButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaving by Home is a cancel: the page's edits are not saved.
            App.appController.windowController.switchPage(WindowController.WindowType.Home, false);
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            if (App.appController.settingController.helpUrls.TryGetValue(_windowType, out var url))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.windowController.closeMainWindow();
        }
    }
}
