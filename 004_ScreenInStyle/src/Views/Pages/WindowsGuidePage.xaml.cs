using ScreenInStyle.Models;
using ScreenInStyle.ViewModels.WindowsGuide;
using ScreenInStyleCommon.Resources.Strings;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// Windows設定ガイド画面。各ボタンは GuideNavigator 経由で PcController が Windows の設定画面を開く。
    /// </summary>
    public partial class WindowsGuidePage : UserControl
    {
        private readonly WindowsGuideViewModel _viewModel;

        public WindowsGuidePage()
        {
            InitializeComponent();

            connectionErrorLabel.Content = AppStrings.note_windowsGuide_connectionError;
            controlPanelExplanationTextBlock.Text = AppStrings.controlPanelExplanation;
            resolutionButton.Content = AppStrings.adjustScreenResolution;
            textSizeButton.Content = AppStrings.changeTextSize;
            powerOptionsButton.Content = AppStrings.powerOptions;
            screenSaverButton.Content = AppStrings.screensaver;
            sleepPasswordButton.Content = AppStrings.sleepPassword;
            soundDeviceButton.Content = AppStrings.soundDevice;
            networkConnectionButton.Content = AppStrings.networkConnections;
            windowsTipsExplanationTextBlock.Text = AppStrings.windowsTipsExplanation;
            windowsTipsButton.Content = AppStrings.windowsTips;

            _viewModel = new WindowsGuideViewModel(new GuideNavigator());
            this.DataContext = _viewModel;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _viewModel.EnterCommand.Execute(null);
            }
            else
            {
                _viewModel.ExitCommand.Execute(null);
            }
        }
    }
}
