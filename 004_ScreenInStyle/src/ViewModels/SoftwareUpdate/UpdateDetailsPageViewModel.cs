/*
 * Shows the current and offered versions and a localized description of the update package, then
 * either moves to the download page or cancels the update wizard. All displayed values are read
 * once in the constructor.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Navigation;
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models;
using ScreenInStyle.Models.SystemHelpers;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Views.Pages.SoftwareUpdate;
using ScreenInStyleCommon.SoftwareUpdate;

namespace ScreenInStyle.ViewModels.SoftwareUpdate
{
    public class UpdateDetailsPageViewModel : BindableBase
    {
        public string CurrentVersion { get; }
        public string LatestVersion { get; }
        public string Description { get; }

        public ICommand NextCommand { get; }
        public ICommand CancelCommand { get; }

        private readonly NavigationService navigation_;
        private readonly SoftwareUpdateController swup_controller_;

        public UpdateDetailsPageViewModel(NavigationService navigation, SoftwareUpdateController swup_controller)
        {
            navigation_ = navigation;
            swup_controller_ = swup_controller;

            NextCommand = new DelegateCommand(Next);
            CancelCommand = new DelegateCommand(Cancel);

            // Package info is read once, so later changes to it do not update this page.
            PackageInfo info = swup_controller_.GetUpdatePackageInfo();
            CurrentVersion = new SystemInforProvider().GetAppVersion().ToString();
            LatestVersion = info.PackageVersion.ToString();
            var culture = new SystemInforProvider().GetCulture();
            // Prefers the description for the UI culture's two-letter language, such as "ja", then
            // the "en" entry, then an empty string.
            Description = info.Description.GetValueOrDefault(culture.TwoLetterISOLanguageName) ?? info.Description.GetValueOrDefault("en") ?? "";
        }

        private void Next()
        {
            navigation_.Navigate(new DownloadingPage(navigation_));
        }

        private void Cancel()
        {
            swup_controller_.CancelUpdateWizard();
        }
    }
}
