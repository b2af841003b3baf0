/*
 * Hands its injected view model and logger to SisContentPage, then builds the page's XAML-declared
 * controls.
 */
namespace ScreenInStyle.UI.Contents;

using Microsoft.Extensions.Logging;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.HotkeyVM;

public partial class HotkeyPage : SisContentPage
{
	public HotkeyPage(HotkeyPageViewModel viewModel,ILogger<HotkeyPage> logger) : base(viewModel,logger)
	{
		InitializeComponent();
	}
}
