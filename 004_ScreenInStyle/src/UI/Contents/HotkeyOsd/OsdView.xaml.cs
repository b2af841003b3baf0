/*
 * Builds the page's XAML-declared controls, then binds them to the injected view model.
 */
namespace ScreenInStyle.UI.Contents.HotkeyOsd;

public partial class OsdView : ContentPage
{
	public OsdView(OsdViewViewModel view_model)
	{
		InitializeComponent();
		BindingContext = view_model;
	}
}
