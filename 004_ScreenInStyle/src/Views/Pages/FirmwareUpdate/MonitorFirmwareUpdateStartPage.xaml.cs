/*
 * Hosts the start step of the monitor firmware update wizard, wiring a view model from the
 * navigation service, update service, wizard manager and product code.
 */
using ScreenInStyle.ViewModels.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ScreenInStyle.Views.Pages.FirmwareUpdate;

[SuppressMessage("Maintainability", "CA1515", Justification = "WPFパーシャルクラス")]
public partial class MonitorFirmwareUpdateStartPage : Page
{
    public MonitorFirmwareUpdateStartPage(
        NavigationService? navigation,
        IFirmwareUpdateService firmwareUpdateService,
        Models.FirmwareUpdate.IMonitorFirmwareUpdateWizardManager wizardManager,
        string productCode)
    {
        InitializeComponent();
        // Unlike the progress page, this page passes no synchronization context and hooks no
        // visibility events.
        DataContext = new MonitorFirmwareUpdateStartPageViewModel(navigation, firmwareUpdateService, wizardManager, productCode);
    }
}
