/*
 * A collection of layout items marked by a Custom flag, filled once at construction.
 */
using ScreenInStyle.Common;

namespace ScreenInStyle.UI.Contents.Slicer
{
	public class LayoutItemGroup : RangedObservableCollection<LayoutItem>
	{
		public bool Custom { get; }

		public LayoutItemGroup(bool custom, IEnumerable<LayoutItem> layouts)
		{
			Custom = custom;
			AddRange(layouts);
		}
	}
}
