/*
 * Runs the monitor firmware update wizard. The constructor loads the start page into the
 * navigation container and passes on the services and the product code. Every close attempt is
 * cancelled except one made through CloseFromWizardManager.
 */
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.Views.Pages.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ScreenInStyle.Views
{
    public partial class MonitorFirmwareUpdateWizardDialog
    {
        private bool closeRequested_;

        public MonitorFirmwareUpdateWizardDialog(IFirmwareUpdateService firmwareUpdateService, IMonitorFirmwareUpdateWizardManager wizardManager, string productCode)
        {
            InitializeComponent();

            var navigationService = Container.NavigationService;
            navigationService.Navigate(new MonitorFirmwareUpdateStartPage(navigationService, firmwareUpdateService, wizardManager, productCode));
        }

        public void CloseFromWizardManager()
        {
            // The flag has to be set before Close, because OnClosing runs inside that call.
            closeRequested_ = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!closeRequested_)
            {
                // This cancels the title-bar button, Alt+F4 and any Close call that does not come
                // through the wizard manager.
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
