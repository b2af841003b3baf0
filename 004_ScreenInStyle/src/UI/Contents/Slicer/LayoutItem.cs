/*
 * Wraps an optional layout for display and editing, keeping the result of Clone() rather than the
 * layout passed in. Name holds the layout's name for the current UI culture and is recomputed
 * whenever the names are replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ScreenInStyle.Slicer.Layout;
using System.Globalization;

namespace ScreenInStyle.UI.Contents.Slicer
{
	public partial class LayoutItem : ObservableObject
	{
		[ObservableProperty]
		public ILayout? layout;

		public bool Custom { get; }
		public bool IsNewCreate { get; set; }

		[ObservableProperty]
		public string name = "";

		public LayoutItem(ILayout? layout) : this(layout, false) { }
		public LayoutItem(ILayout? layout, bool custom) : this(layout, custom, false) { }

		public LayoutItem(ILayout? layout, bool custom, bool isNewCreate)
		{
			// A null layout leaves Layout null and Name empty.
			Layout = layout?.Clone();
			Custom = custom;
			IsNewCreate = isNewCreate;

			Name = Layout?.NameFor(CultureInfo.CurrentUICulture) ?? "";
		}

		/// <summary>
		/// SLIcerのレイアウト名をアップデートする
		/// </summary>
		public void UpdateLayoutNames(Dictionary<string, string> names)
		{
			// Without a layout the names are ignored and Name stays as it was.
			if (Layout == null) return;

			Layout.Names.Clear();
			names.ForEach(x => Layout.Names.Add(x.Key, x.Value));

			// Re-reading the name makes bound views show the new text for the current culture.
			Name = Layout?.NameFor(CultureInfo.CurrentUICulture) ?? "";
		}
	}
}
