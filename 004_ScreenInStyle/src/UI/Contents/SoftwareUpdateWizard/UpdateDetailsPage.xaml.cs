/*
 * Code-behind for the update details page that builds its view model from the injected update and
 * system-info services.
 */
using ScreenInStyleCommon.SoftwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;
public partial class UpdateDetailsPage : ContentPage
{
    public UpdateDetailsPage(ISoftwareUpdateService swup_service, ISystemInfoProvider system_info_provider)
    {
        InitializeComponent();
        // Wrapping this page's own Navigation lets the view model navigate within the stack that
        // shows this page.
        BindingContext = new UpdateDetailsPageViewModel(new TypeBasedNavigation(Navigation), swup_service, system_info_provider);
    }
}
