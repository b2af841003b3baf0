/*
 * Pairs a layout item with a target monitor for a registered setting. LayoutSetting is rebuilt
 * from the layout id and monitor on each read, and the monitor label depends on "any" wildcards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyle.Slicer.Setting;

namespace ScreenInStyle.UI.Contents.Slicer
{
	public partial class RegisteredSettingItem : ObservableObject
	{
		[ObservableProperty]
		public LayoutItem layoutItem;
		/// <summary>
		/// A new object is made on each access, and it reads Layout.Id, so LayoutItem.Layout must
		/// be set.
		/// </summary>
		public LayoutSetting LayoutSetting => new LayoutSetting(LayoutItem.Layout.Id, Monitor);
		public IMonitor Monitor { get; }
		public string DisplayMonitorName
		{
			get
			{
				// The "any" wildcard check ignores case.
				bool is_any_product = Monitor.Product.ToLower() == "any";
				bool is_any_serial = Monitor.Serial.ToLower() == "any";

				// Example: product "ABC" with serial "any" gives the all-serials label for ABC; an
				// "any" product gives the all-monitors label whatever the serial.
				if (is_any_product == false && is_any_serial == true)
				{
					return string.Format(AppStrings.allSerialNumberProductName, Monitor.DisplayProduct);
				}
				else if (is_any_product == false && is_any_serial == false)
				{
					return Monitor.DisplayProduct + " (" + Monitor.Serial + ")";
				}
				else
				{
					return AppStrings.allMonitor;
				}
			}
		}

		public RegisteredSettingItem(LayoutItem layout_item, IMonitor target_monitor)
		{
			this.LayoutItem = layout_item;
			this.Monitor = target_monitor;
		}
	}
}
