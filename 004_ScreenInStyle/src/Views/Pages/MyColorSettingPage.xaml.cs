using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// マイカラー設定画面。選んだモニターの現在の画質を取り込み (MyColorSettingController.createSetting)、
    /// OK で保存する。保存した設定はタスクトレイのメニュー、または自動適用で全モニターに反映される。
    /// </summary>
    public partial class MyColorSettingPage : UserControl
    {
        /// <summary>編集中の設定。取り込むまでは保存済みの設定の写し</summary>
        private MyColorSettingConfig _configTemp = new MyColorSettingConfig();

        public MyColorSettingPage()
        {
            InitializeComponent();

            howToApplyLabel.Content = AppStrings.note_myColorSetting_howToApply1 + " " + AppStrings.note_myColorSetting_howToApply2;
            usingAutoEcoViewLabel.Content = AppStrings.note_myColorSetting_usingAutoEcoView;
            usbNotConnectedLabel.Content = AppStrings.note_myColorSetting_usbNotConnected;
            failedToImportLabel.Content = AppStrings.note_myColorSetting_usbNotConnected;
            myColorSettingEnabledCheckBox.Content = AppStrings.myColorSettingEnabled;
            sourceMonitorLabel.Content = AppStrings.monitor;
            identifyButton.Content = AppStrings.identify;
            useOsdTextBlock.Text = AppStrings.note_myColorSetting_useOSD;
            importButton.Content = AppStrings.import + " >>";
            myColorSettingLabel.Content = AppStrings.myColorSettingToBeApplied;
            autoApplyCheckBox.Content = AppStrings.myColorSettingAutoApply;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                // 設定を復元
                App.appController.settingController.deserialize();
                _configTemp = new MyColorSettingConfig();
                _configTemp.init(App.appController.settingController.myColorSettingConfig);

                var monitors = App.appController.monitorController.supportedMonitorList().OrderBy(m => m.product + m.serial).ToList();
                sourceMonitorComboBox.ItemsSource = monitors;
                // The monitor the saved setting came from is selected again, else the first.
                sourceMonitorComboBox.SelectedItem = monitors.FirstOrDefault(m => m.product == _configTemp.product && m.serial == _configTemp.serial) ?? monitors.FirstOrDefault();

                failedToImportLabel.Visibility = Visibility.Collapsed;
                showConfig();
            }
        }

        private void showConfig()
        {
            myColorSettingEnabledCheckBox.IsChecked = _configTemp.isEnabled;
            autoApplyCheckBox.IsChecked = _configTemp.isAutoApply;

            var items = new List<KeyValuePair<string, string>>();
            // Nothing is listed until a monitor's setting has been imported.
            if (!string.IsNullOrEmpty(_configTemp.product))
            {
                items.Add(new KeyValuePair<string, string>(AppStrings.monitor, _configTemp.product + " " + _configTemp.serial));
                string colorModeName = App.appController.capabilityController.allColorModes
                    .Where(x => Equals(x.Key, _configTemp.colorMode)).Select(x => x.Value).FirstOrDefault();
                items.Add(new KeyValuePair<string, string>(AppStrings.colorMode, colorModeName ?? $"{_configTemp.colorMode}"));
                if (_configTemp.brightness != null) items.Add(new KeyValuePair<string, string>(AppStrings.brightness, $"{_configTemp.brightness}"));
                if (_configTemp.contrast != null) items.Add(new KeyValuePair<string, string>(AppStrings.contrast, $"{_configTemp.contrast}"));
                if (_configTemp.colorTemperature != null) items.Add(new KeyValuePair<string, string>(AppStrings.colorTemperature, $"{_configTemp.colorTemperature} K"));
                if (_configTemp.gamma != null) items.Add(new KeyValuePair<string, string>(AppStrings.gamma, $"{_configTemp.gamma}"));
                if (_configTemp.rGain != null) items.Add(new KeyValuePair<string, string>(AppStrings.gain, $"{_configTemp.rGain}, {_configTemp.gGain}, {_configTemp.bGain}"));
                if (_configTemp.autoEcoViewSettings != null) items.Add(new KeyValuePair<string, string>(AppStrings.autoEcoView, _configTemp.autoEcoViewSettings.isAutoEcoViewEnabled == true ? AppStrings.on : AppStrings.off));
            }
            myColorSettingsDataGrid.ItemsSource = items;

            updateControls();
        }

        private void updateControls()
        {
            bool enabled = myColorSettingEnabledCheckBox.IsChecked == true;
            myColorSettingsUIGrid.IsEnabled = enabled;

            var monitor = sourceMonitorComboBox.SelectedItem as Monitor;
            identifyButton.IsEnabled = enabled && monitor != null;
            importButton.IsEnabled = enabled && monitor != null;

            usbNotConnectedLabel.Visibility = App.appController.monitorController.supportedMonitorList().Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // 取り込んだ設定で Auto EcoView が有効なとき、明るさは Auto EcoView が制御する
            usingAutoEcoViewLabel.Visibility = _configTemp.autoEcoViewSettings?.isAutoEcoViewEnabled == true ? Visibility.Visible : Visibility.Collapsed;
        }

        private void myColorSettingEnabledCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            updateControls();
        }

        private void sourceMonitorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateControls();
        }

        private void identifyButton_Click(object sender, RoutedEventArgs e)
        {
            if (sourceMonitorComboBox.SelectedItem is not Monitor monitor) return;

            // As on the home page: the OSD information is shown on the chosen monitor only, and
            // the button stays disabled until it is hidden again.
            uint keyLockState = 0;
            Action hideCompletedCallback = () =>
            {
                lock (App.appController.monitorController.lockObject)
                {
                    App.appController.monitorController.hideSpecialInformation(monitor.serial, monitor.product, keyLockState);
                }
                Dispatcher.BeginInvoke((Action)updateControls);
            };
            identifyButton.IsEnabled = false;
            lock (App.appController.monitorController.lockObject)
            {
                keyLockState = App.appController.monitorController.showSpecialInformation(monitor.serial, monitor.product, hideCompletedCallback);
            }
        }

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            if (sourceMonitorComboBox.SelectedItem is not Monitor monitor) return;

            failedToImportLabel.Visibility = Visibility.Collapsed;
            try
            {
                lock (App.appController.monitorController.lockObject)
                {
                    _configTemp = App.appController.myColorSettingController.createSetting(
                        myColorSettingEnabledCheckBox.IsChecked == true, autoApplyCheckBox.IsChecked == true, monitor);
                }
            }
            catch (Exception ex)
            {
                // The monitor could not be read (power off, no signal or no USB); the previous
                // setting is kept.
                App.appController.logController.logger.Error("0", ex);
                failedToImportLabel.Visibility = Visibility.Visible;
            }
            showConfig();
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            _configTemp = new MyColorSettingConfig();
            failedToImportLabel.Visibility = Visibility.Collapsed;
            showConfig();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            _configTemp.isEnabled = myColorSettingEnabledCheckBox.IsChecked == true;
            _configTemp.isAutoApply = autoApplyCheckBox.IsChecked == true;
            App.appController.settingController.myColorSettingConfig.init(_configTemp);
            App.appController.settingController.serialize();
            App.appController.myColorSettingController.onOK();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }
    }
}
