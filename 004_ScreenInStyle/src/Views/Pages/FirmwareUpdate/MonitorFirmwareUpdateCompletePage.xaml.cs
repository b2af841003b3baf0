/*
 * Code-behind for the firmware-update completion page: it loads its XAML and sets as DataContext a
 * view model built from the product code, update service and wizard manager passed in.
 */
using ScreenInStyle.Models.FirmwareUpdate;
using ScreenInStyle.ViewModels.FirmwareUpdate;
using ScreenInStyle.Views.Common;
using ScreenInStyleCommon.FirmwareUpdate;
using System.Windows.Controls;

namespace ScreenInStyle.Views.Pages.FirmwareUpdate
{
    /// <summary>
    /// MonitorFirmwareUpdateCompletePage.xaml の相互作用ロジック
    /// </summary>
    public partial class MonitorFirmwareUpdateCompletePage : Page
    {
        public MonitorFirmwareUpdateCompletePage(string productCode, IFirmwareUpdateService firmwareUpdateService, IMonitorFirmwareUpdateWizardManager wizardManager)
        {
            InitializeComponent();
            DataContext = new MonitorFirmwareUpdateCompletePageViewModel(productCode, firmwareUpdateService, wizardManager);
        }
    }
}
