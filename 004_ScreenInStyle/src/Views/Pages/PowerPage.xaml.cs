/*
 * Builds a new power view model every time the page becomes visible and wires it to shim services
 * plus a dialog manager over the page's confirm modal. It makes that model the DataContext and
 * runs its Enter command. On hide, it runs Exit on the most recently built model.
 */
using ScreenInStyle.AppSettings;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Controllers;
using ScreenInStyle.Shim;
using ScreenInStyle.UI.Contents;
using ScreenInStyle.ViewModels.Shim;
using ScreenInStyle.Views.CompatibilityMode;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    public partial class PowerPage : UserControl
    {
        /// <summary>
        /// Holds the model from the latest showing, so the hide handler can reach it.
        /// </summary>
        private PowerPageViewModel _viewModel;

        public PowerPage()
        {
            InitializeComponent();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var dialog = new DialogManager(_confirmModal);
                // A fresh instance per showing means no view-model state carries over between
                // visits.
                _viewModel = new PowerPageViewModel(
                    new MonitorServiceShim(),
                    new AppSettingsServiceShim(),
                    new AppCapabilityServiceShim(),
                    new SystemPowerServiceShim(),
                    new SystemSettingServiceShim(),
                    new NavigationServiceShim(),
                    dialog);
                this.DataContext = _viewModel;
                _viewModel.EnterCommand.Execute(null);
            }
            else
            {
                // Null-conditional because a hide can arrive before any show has created a model.
                _viewModel?.ExitCommand.Execute(null);
            }
        }
    }
}
