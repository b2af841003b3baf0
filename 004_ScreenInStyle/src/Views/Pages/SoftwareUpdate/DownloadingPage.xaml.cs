/*
 * Code-behind for the software download page. It binds a view model that is built from the
 * app-wide software update controller, the given navigation service and this page's dispatcher. It
 * then calls that view model's Enter or Exit each time the page becomes shown or hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ScreenInStyle.Controllers;
using ScreenInStyle.ViewModels.SoftwareUpdate;
using ScreenInStyle.Properties;
using ScreenInStyle.Libs;

namespace ScreenInStyle.Views.Pages.SoftwareUpdate
{
    /// <summary>
    /// DownloadingPage.xaml の相互作用ロジック
    /// </summary>
    public partial class DownloadingPage : Page
    {
        public DownloadingPage(NavigationService navigation)
        {
            InitializeComponent();
            SoftwareUpdateController cont = App.appController.softwareUpdateController;
            DownloadingPageViewModel vm = new DownloadingPageViewModel(navigation, cont, this.Dispatcher);
            DataContext = vm;

            // ページの表示状態変更を監視し、表示状態になったらDataContextのEnter()を、非表示状態になったらExit()を実行する
            this.IsVisibleChanged += DownloadingPage_IsVisibleChanged;
        }
        private void DownloadingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new IsVisible value. The as-cast with ?. skips the call if
            // DataContext no longer holds this view model type.
            if ((bool)e.NewValue == true)
            {
                (this.DataContext as DownloadingPageViewModel)?.Enter();
            }
            else
            {
                (this.DataContext as DownloadingPageViewModel)?.Exit();
            }
        }
    }
}
