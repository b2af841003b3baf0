/*
 * Hosts the progress step of the monitor firmware update wizard. The constructor builds a view
 * model from the navigation service, update service, wizard manager, the current synchronization
 * context and the product code. Visibility changes then call Enter when the page becomes visible
 * and Exit when it is hidden.
 */
using ScreenInStyle.ViewModels.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ScreenInStyle.Views.Pages.FirmwareUpdate;

[SuppressMessage("Maintainability", "CA1515", Justification = "WPFパーシャルクラス")]
public partial class MonitorFirmwareUpdateProgressPage : Page
{
    public MonitorFirmwareUpdateProgressPage(
        NavigationService? navigation,
        IFirmwareUpdateService firmwareUpdateService,
        Models.FirmwareUpdate.IMonitorFirmwareUpdateWizardManager wizardManager,
        string productCode)
    {
        InitializeComponent();
        // Must be constructed on a thread that has a SynchronizationContext; otherwise
        // construction throws before the view model exists.
        var syncContext = System.Threading.SynchronizationContext.Current ?? throw new InvalidOperationException("SynchronizationContext is not available.");
        DataContext = new MonitorFirmwareUpdateProgressPageViewModel(
            navigation,
            firmwareUpdateService,
            wizardManager,
            syncContext,
            productCode);

        IsVisibleChanged += this.ProgressPage_IsVisibleChanged;
    }

    /// <summary>
    /// Enter and Exit are skipped if DataContext has been replaced by another type.
    /// </summary>
    private void ProgressPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            (DataContext as MonitorFirmwareUpdateProgressPageViewModel)?.Enter();
        }
        else
        {
            (DataContext as MonitorFirmwareUpdateProgressPageViewModel)?.Exit();
        }
    }
}
