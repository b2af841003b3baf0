using ScreenInStyle.Controllers;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.Resources.Strings;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// マルチモニタ同期設定画面。チェックした項目は、あるモニターのボタンで変えた値が他のモニターにも反映される
    /// (MultiMonitorSyncController)。
    /// </summary>
    public partial class MultiMonitorSyncPage : UserControl
    {
        public MultiMonitorSyncPage()
        {
            InitializeComponent();

            usbNotConnectedLabel.Content = AppStrings.note_multiMonitorSync_usbNotConnected;
            autoEcoViewMonitorNotFoundLabel.Content = AppStrings.note_multiMonitorSync_autoEcoViewMonitorNotFound;
            multiMonitorSyncExplanationTextBlock.Text = AppStrings.multiMonitorSyncExplanation;
            colorModeCheckBox.Content = AppStrings.colorMode;
            brightnessCheckBox.Content = AppStrings.brightness;
            contrastCheckBox.Content = AppStrings.contrast;
            colorTemperatureCheckBox.Content = AppStrings.colorTemperature;
            gammaCheckBox.Content = AppStrings.gamma;
            autoEcoViewExplanationTextBlock.Text = AppStrings.autoEcoViewExplanation;
            autoEcoViewCheckBox.Content = AppStrings.autoEcoView;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                // 設定を復元。編集は一時設定に対して行い、OK で保存する
                App.appController.settingController.deserialize();
                App.appController.settingController.multiMonitorSyncConfigTemp.init(App.appController.settingController.multiMonitorSyncConfig);
                showConfig(App.appController.settingController.multiMonitorSyncConfigTemp);
            }
        }

        private void showConfig(MultiMonitorSyncConfig config)
        {
            colorModeCheckBox.IsChecked = config.colorMode;
            brightnessCheckBox.IsChecked = config.brightness;
            contrastCheckBox.IsChecked = config.contrast;
            colorTemperatureCheckBox.IsChecked = config.colorTemperature;
            gammaCheckBox.IsChecked = config.gamma;
            autoEcoViewCheckBox.IsChecked = config.autoEcoViewSync;
            updateInfoPanels();
        }

        private void updateInfoPanels()
        {
            usbNotConnectedLabel.Visibility = App.appController.monitorController.supportedMonitorList().Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Auto EcoView 同期の基準になる、Auto EcoView が有効なモニターがない
            autoEcoViewMonitorNotFoundLabel.Visibility = Visibility.Collapsed;
            if (autoEcoViewCheckBox.IsChecked == true
                && App.appController.monitorController.monitorSupportedAutoEcoViewList().Count >= 1
                && App.appController.monitorController.autoEcoViewOnMonitorCount() == 0)
            {
                autoEcoViewMonitorNotFoundLabel.Visibility = Visibility.Visible;
            }
        }

        private void autoEcoViewCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            updateInfoPanels();
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.settingController.restoreDefault(SettingController.SettingType.MultiMonitorSync);
            showConfig(App.appController.settingController.multiMonitorSyncConfigTemp);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            var config = App.appController.settingController.multiMonitorSyncConfigTemp;
            config.colorMode = colorModeCheckBox.IsChecked == true;
            config.brightness = brightnessCheckBox.IsChecked == true;
            config.contrast = contrastCheckBox.IsChecked == true;
            config.colorTemperature = colorTemperatureCheckBox.IsChecked == true;
            config.gamma = gammaCheckBox.IsChecked == true;
            config.autoEcoViewSync = autoEcoViewCheckBox.IsChecked == true;

            App.appController.settingController.multiMonitorSyncConfig.init(config);
            App.appController.settingController.serialize();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }
    }
}
