/*
 * Code-behind for the update details page. It binds a view model built from the given navigation
 * service and the same app-wide software update controller that the other update pages use.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.SoftwareUpdate;

namespace ScreenInStyle.Views.Pages.SoftwareUpdate
{
    /// <summary>
    /// UpdateDetailsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateDetailsPage : Page
    {
        public UpdateDetailsPage(NavigationService navigation)
        {
            InitializeComponent();
            SoftwareUpdateController cont = App.appController.softwareUpdateController;
            UpdateDetailsPageViewModel vm = new UpdateDetailsPageViewModel(navigation, cont);
            DataContext = vm;
        }
    }
}
