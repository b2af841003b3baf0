/*
 * Code-behind for the install waiting page. It binds a view model built on the app-wide software
 * update controller and, unlike the other update pages, takes no navigation service.
 */
using System.Windows.Controls;

using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.SoftwareUpdate;
using ScreenInStyle.Properties;
using ScreenInStyle.Libs;

namespace ScreenInStyle.Views.Pages.SoftwareUpdate
{
    /// <summary>
    /// WaitInstallPage.xaml の相互作用ロジック
    /// </summary>
    public partial class WaitInstallPage : Page
    {
        public WaitInstallPage()
        {
            InitializeComponent();
            WaitInstallPageViewModel vm = new WaitInstallPageViewModel(App.appController.softwareUpdateController);
            DataContext = vm;
        }
    }
}
