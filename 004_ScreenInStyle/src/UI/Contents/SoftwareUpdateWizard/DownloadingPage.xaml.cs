using ScreenInStyleCommon.SoftwareUpdate;
using CommunityToolkit.Maui.Core;

namespace ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

/// <summary>
/// It downloads the new software and it shows the progress.
/// </summary>
public partial class DownloadingPage : ContentPage
{
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="swup_service">Software update service singleton</param>
	public DownloadingPage(ISoftwareUpdateService swup_service)
	{
		InitializeComponent();
		// The view model gets this page's Navigation and Dispatcher, so it must be built after
		// InitializeComponent and bound here rather than declared in XAML.
		this.BindingContext = new DownloadingPageViewModel(new TypeBasedNavigation(this.Navigation), swup_service, this.Dispatcher);
	}
}
