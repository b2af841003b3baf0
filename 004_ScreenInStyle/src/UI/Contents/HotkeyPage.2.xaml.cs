/*
 * Partial page class holding string lookups keyed by hotkey type and execution target; its
 * constructor loads the page's XAML layout.
 */
using ScreenInStyle.UI.Common;
using Microsoft.Maui.Controls;
using ScreenInStyle.UI.Contents.Hotkey;
using ScreenInStyle.Models;

namespace ScreenInStyle.UI.Contents;

public partial class HotkeyPage : SisContentPage
{
	private IReadOnlyDictionary<HotkeyPageViewModel.HotkeyType, string> ModifierKeyStringDic;
    private IReadOnlyDictionary<HotkeyExecutionTarget, string> HotkeyToStringDic;

	public HotkeyPage()
	{
		// Creates the controls declared in this class's XAML markup.
		InitializeComponent();
	}

	private sealed partial class ex
	{
		public ex()
		{
		}
	}
}
