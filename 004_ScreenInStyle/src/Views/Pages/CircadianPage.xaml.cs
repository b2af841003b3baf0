using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.Circadian;
using ScreenInStyleCommon.Resources.Strings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// サーカディアン調光設定画面。時刻と色温度の編集は一時設定に書かれ、CircadianPreviewManager を通じて
    /// モニターでプレビューされる。OK で保存する。
    /// </summary>
    public partial class CircadianPage : UserControl
    {
        /// <summary>
        /// Times offered for the day (max) and night (min) settings, in 30-minute steps; the preview
        /// slider's value is the index into this list (previewTimeId).
        /// </summary>
        private static readonly List<string> Times = Enumerable.Range(0, 48).Select(i => $"{i / 2:00}:{i % 2 * 30:00}").ToList();

        private ICircadianPreviewManager _previewManager;

        /// <summary>While true, control handlers do not write into the config.</summary>
        private bool _initial = true;

        public CircadianPage()
        {
            InitializeComponent();

            usbNotConnectedLabel.Content = AppStrings.note_circadian_usbNotConnected;
            user2Label.Content = AppStrings.note_circadian_user2;
            circadianEnabledCheckBox.Content = AppStrings.circadianEnabled;
            timeLabel.Content = AppStrings.time;
            colorTemperatureLabel.Content = AppStrings.colorTemperature;
            maxLabel.Content = AppStrings.max;
            minLabel.Content = AppStrings.min;
            previewLabel.Content = AppStrings.preview;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;

            maxTimeComboBox.ItemsSource = Times;
            minTimeComboBox.ItemsSource = Times;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                App.appController.logController.logger.Debug("IsVisibleChanged");

                // 設定を復元
                App.appController.settingController.deserialize();
                App.appController.settingController.circadianConfigTemp = App.appController.settingController.circadianConfig.getCopy();
                _previewManager = new CircadianPreviewManager(
                    App.appController.settingController,
                    App.appController.circadianController,
                    App.appController.windowController);

                showConfig();
                if (_previewManager.CircadianEnabled)
                {
                    _previewManager.UpdatePreview();
                }
            }
            else
            {
                // Leaving the page ends the preview; the monitors go back to the saved setting.
                _previewManager?.EndPreview();
            }
        }

        private void showConfig()
        {
            _initial = true;

            var colorTemperatures = _previewManager.ColorTemperatures
                .Select(t => new KeyValuePair<uint, string>(t, $"{t} K")).ToList();
            maxColorTemperatureComboBox.ItemsSource = colorTemperatures;
            minColorTemperatureComboBox.ItemsSource = colorTemperatures;

            circadianEnabledCheckBox.IsChecked = _previewManager.CircadianEnabled;
            maxTimeComboBox.SelectedItem = _previewManager.MaxTime;
            maxColorTemperatureComboBox.SelectedValue = _previewManager.MaxColorTemperature;
            minTimeComboBox.SelectedItem = _previewManager.MinTime;
            minColorTemperatureComboBox.SelectedValue = _previewManager.MinColorTemperature;
            previewTimeSlider.Value = _previewManager.PreviewTimeId;
            previewTimeLabel.Content = Times[(int)previewTimeSlider.Value];

            _initial = false;
            updateControls();
        }

        private void updateControls()
        {
            bool enabled = circadianEnabledCheckBox.IsChecked == true;
            circadianSettingsGrid.IsEnabled = enabled;
            previewPanel.IsEnabled = enabled;
            usbNotConnectedLabel.Visibility = App.appController.monitorController.supportedMonitorList().Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void circadianEnabledCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (_initial) return;
            _previewManager.CircadianEnabled = circadianEnabledCheckBox.IsChecked == true;
            updateControls();
        }

        private void maxTimeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initial || maxTimeComboBox.SelectedItem == null) return;
            _previewManager.MaxTime = (string)maxTimeComboBox.SelectedItem;
        }

        private void maxColorTemperatureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initial || maxColorTemperatureComboBox.SelectedValue == null) return;
            _previewManager.MaxColorTemperature = (uint)maxColorTemperatureComboBox.SelectedValue;
        }

        private void minTimeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initial || minTimeComboBox.SelectedItem == null) return;
            _previewManager.MinTime = (string)minTimeComboBox.SelectedItem;
        }

        private void minColorTemperatureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_initial || minColorTemperatureComboBox.SelectedValue == null) return;
            _previewManager.MinColorTemperature = (uint)minColorTemperatureComboBox.SelectedValue;
        }

        private void previewTimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (previewTimeLabel != null)
            {
                previewTimeLabel.Content = Times[(int)previewTimeSlider.Value];
            }
            if (_initial) return;
            _previewManager.PreviewTimeId = (uint)previewTimeSlider.Value;
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.settingController.restoreDefault(SettingController.SettingType.Circadian);
            showConfig();
            _previewManager.UpdatePreview();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            App.appController.logController.logger.Debug("Click");

            App.appController.settingController.circadianConfig.init(App.appController.settingController.circadianConfigTemp.getCopy());
            App.appController.settingController.serialize();
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }
    }
}
