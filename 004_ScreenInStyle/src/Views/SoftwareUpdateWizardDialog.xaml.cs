/*
 * Software update wizard window that opens on the update details page. The page gets the
 * container's navigation service so it can move to later pages, and left-button presses drag the
 * window.
 */
using ScreenInStyle.Views.Pages.SoftwareUpdate;
using System.Windows;
using System.Windows.Input;

namespace ScreenInStyle.Views
{
    /// <summary>
    /// SoftwareUpdateWizardDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SoftwareUpdateWizardDialog : Window
    {
        public SoftwareUpdateWizardDialog()
        {
            InitializeComponent();

            var navigationService = Container.NavigationService;
            navigationService.Navigate(new UpdateDetailsPage(navigationService));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
