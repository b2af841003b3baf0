using ScreenInStyle.AppSettings;
using ScreenInStyle.Shim;
using ScreenInStyle.UI.Contents;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyleCommon.Resources.Strings;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// 集中管理サーバー設定画面
    /// </summary>
    public partial class ServerSettingsPage : UserControl
    {
        private ServerSettingsPageViewModel _viewModel;

        public ServerSettingsPage()
        {
            InitializeComponent();

            connectionSuccessLabel.Content = AppStrings.note_serverSettings_connectionSuccess;
            serverNotFoundLabel.Content = AppStrings.note_serverSettings_serverNotFound;
            connectionErrorLabel.Content = AppStrings.note_serverSettings_connectionError;
            connectionFileErrorLabel.Content = AppStrings.note_serverSettings_connectionFileError;
            serverConnectionEnabledCheckBox.Content = AppStrings.serverConnectionEnabled;
            serverAddressLabel.Content = AppStrings.serverAddress;
            testConnectionButton.Content = AppStrings.testConnection;
            importConnectionFileButton.Content = AppStrings.importConnectionFile;
            firmwareUpdateEnabledCheckBox.Content = AppStrings.firmwareUpdateEnabled;
            firmwareServerAddressLabel.Content = AppStrings.serverAddress;
            checkIntervalLabel.Content = AppStrings.checkInterval;
            lastCheckedAtLabel.Content = AppStrings.lastCheckedAt;
            checkNowButton.Content = AppStrings.checkNow;
            resetButton.Content = AppStrings.reset;
            okButton.Content = AppStrings.ok;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // A fresh view model on every show reads the saved settings again, so edits left
                // without OK are dropped.
                App.appController.settingController.deserialize();
                _viewModel = new ServerSettingsPageViewModel(
                    new AppSettingsServiceShim(),
                    new NavigationServiceShim(),
                    App.appController.serverSettingsController,
                    App.appController.firmwareUpdateService);
                this.DataContext = _viewModel;
            }
        }
    }
}
