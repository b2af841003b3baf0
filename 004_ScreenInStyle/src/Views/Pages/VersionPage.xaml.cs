/*
 * Shows version information through a single view model created in the constructor. That model
 * gets the software update controller, a settings shim and this page's Dispatcher. Visibility
 * changes run Enter or Exit on that same instance, so its state persists across showings.
 */
using ScreenInStyle.AppSettings;
using ScreenInStyle.UI.Contents;
using System.Windows;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// バージョン情報
    /// </summary>
    public partial class VersionPage : UserControl
    {
        private readonly VersionPageViewModel viewModel_;

        public VersionPage()
        {
            InitializeComponent();
            var updateService = App.appController.softwareUpdateController;
            var settingService = new AppSettingsServiceShim();
            // The view model receives this page's Dispatcher wrapped in an adapter instead of the
            // raw WPF type.
            var dispatcher = new Common.WpfDispatcherAdapter(this.Dispatcher);
            viewModel_ = new VersionPageViewModel(updateService, settingService, dispatcher);
            this.DataContext = viewModel_;
            this.IsVisibleChanged += VersionPage_IsVisibleChanged;
        }

        private void VersionPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                viewModel_.EnterCommand.Execute(null);
            }
            else
            {
                viewModel_.ExitCommand.Execute(null);
            }
        }
    }
}
