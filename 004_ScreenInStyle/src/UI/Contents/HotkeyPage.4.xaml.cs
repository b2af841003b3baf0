/*
 * Sets up the hotkey page by turning each registered hotkey into a gesture list item, and sorts
 * that list when a sort is requested.
 */
namespace ScreenInStyle.UI.Contents;
using ScreenInStyle.UI.Common;

public partial class HotkeyPage : SisContentPage
{
	public HotkeyPage()
	{
		InitializeComponent();
		ViewModel.References.AddRange(new object[] { GestureVM });
		// Each field is paired with a flag that is set when it is non-empty.
		ViewModel.RegisteredHotkeys.ForEach(h => GestureVM.GestureItems.Add(new (h.Relationship, h.Name, (h.Hotkey, !string.IsNullOrEmpty(h.Hotkey)), (h.Monitor, !string.IsNullOrEmpty(h.Monitor)), (h.Detail, !string.IsNullOrEmpty(h.Detail)) ,(h, h.IsMultiLayoutHotkey))));
		this.Headline = new PageHeadline("AdvSettingHotkey", "ArrowLeft", "ic_Hotkey3");

		ViewModel.SortTriggered += (columnId, sortColumn) =>
		{
			// Items sort by Relationship, with null treated as an empty string.
			GestureVM.GestureItems.ListItems.Sort(x => x.Key.Relationship ?? "");
		};
	}

}
