/*
 * Offers two commands: Install asks the update controller to install the package, and Cancel ends
 * the update wizard.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.SystemHelpers;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Views.Pages.SoftwareUpdate;

namespace ScreenInStyle.ViewModels.SoftwareUpdate
{
    internal class WaitInstallPageViewModel : BindableBase
    {
        private readonly SoftwareUpdateController swup_controller_;

        public DelegateCommand InstallCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public WaitInstallPageViewModel(SoftwareUpdateController swup_controller)
        {
            swup_controller_ = swup_controller;

            InstallCommand = new DelegateCommand(Install);
            CancelCommand = new DelegateCommand(Cancel);
        }

        private void Install()
        {
            swup_controller_.InstallPackage();
        }

        private void Cancel()
        {
            swup_controller_.CancelUpdateWizard();
        }
    }
}
