using ScreenInStyle.Controllers;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.Resources.Strings;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// マウスポインタ設定画面。保存すると MPUConfig.ConfigurationChanged で
    /// MousePointerUtilityController がフックを張り直す。
    /// </summary>
    public partial class MousePointerUtilityPage : UserControl
    {
        public MousePointerUtilityPage()
        {
            InitializeComponent();

            mpuGuideTextBlock.Text = AppStrings.mpuGuideTip;
            warpEnabledCheckBox.Content = AppStrings.mpuWarpPointerEnabled;
            smoothEnabledCheckBox.Content = AppStrings.mpuShoothPointerEnabled;
            positionIndicatorEnabledCheckBox.Content = AppStrings.mpuPointerPosisionIndicatorEnabled;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                var config = App.appController.settingController.mpuConfig;
                warpEnabledCheckBox.IsChecked = config.WarpEnabled;
                smoothEnabledCheckBox.IsChecked = config.SmoothEnabled;
                positionIndicatorEnabledCheckBox.IsChecked = config.PositionIndicatorEnabled;
            }
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            // 既定値はすべて無効
            var config = new MPUConfig();
            warpEnabledCheckBox.IsChecked = config.WarpEnabled;
            smoothEnabledCheckBox.IsChecked = config.SmoothEnabled;
            positionIndicatorEnabledCheckBox.IsChecked = config.PositionIndicatorEnabled;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            // init updates the live section in place and raises ConfigurationChanged.
            App.appController.settingController.mpuConfig.init(new MPUConfig
            {
                WarpEnabled = warpEnabledCheckBox.IsChecked == true,
                SmoothEnabled = smoothEnabledCheckBox.IsChecked == true,
                PositionIndicatorEnabled = positionIndicatorEnabledCheckBox.IsChecked == true,
            });
            App.appController.settingController.serialize();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }
    }
}
