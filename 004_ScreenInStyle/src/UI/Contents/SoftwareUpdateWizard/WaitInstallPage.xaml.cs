/*
 * Wizard page whose view model passes the Install and Cancel commands straight to the injected
 * update service, which installs the package or closes the wizard.
 */
using NLog;
using ScreenInStyleCommon.SoftwareUpdate;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

public partial class WaitInstallPage : ContentPage
{
    public WaitInstallPage(ISoftwareUpdateService swup_service)
    {
        InitializeComponent();
        BindingContext = new WaitInstallPageViewModel(swup_service); //BD (ViewModelをContextに設定 サブコンポーネントでも使用可能)
    }
}

internal partial class WaitInstallPageViewModel : ObservableObject
{
    private readonly ISoftwareUpdateService swup_service_;
    public WaitInstallPageViewModel(ISoftwareUpdateService swup_service)
    {
        swup_service_ = swup_service;
    }

    /// <summary>
    /// The toolkit generates an InstallCommand property from this method, and the page's bindings
    /// reach it through the binding context.
    /// </summary>
    [RelayCommand]
    void Install()
    {
        swup_service_.InstallPackage();
    }

    [RelayCommand]
    void Cancel()
    {
        swup_service_.CancelUpdateWizard();
    }
}
