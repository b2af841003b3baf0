/*
 * Describes a monitor choice for the slicer: either one specific monitor or a group of monitors
 * under a ConfigType that picks the label.
 */
using ScreenInStyle.MonitorManagement;
using ScreenInStyleCommon.Resources.Strings;
using ScreenInStyle.Slicer.Setting;

namespace ScreenInStyle.UI.Contents.Slicer
{
	public class MonitorItem
	{
		public IGeneralMonitor Monitor { get; }
		public IEnumerable<IGeneralMonitor> Monitors { get; }
		public ConfigType ConfigType;

		public string DisplayName
		{
			get
			{
				// Settings gives the all-monitors label, Product a product-wide label, and
				// anything else shows product and serial, such as "ABC (123)".
				return ConfigType switch
				{
					ConfigType.Settings => AppStrings.allMonitor,
					ConfigType.Product => string.Format(AppStrings.allSerialNumberProductName, Monitor.DisplayProduct),
					_ => Monitor.DisplayProduct + " (" + Monitor.Serial + ")",
				};
			}
		}

		public MonitorItem(IGeneralMonitor monitor)
		{
			Monitor = monitor;
			Monitors = new List<IGeneralMonitor>() { monitor };
			ConfigType = ConfigType.Specific;
		}

		public MonitorItem(IEnumerable<IGeneralMonitor> monitors, ConfigType configType)
		{
			// First() throws on an empty sequence; the first monitor supplies the label.
			Monitor = monitors.First();
			Monitors = monitors;
			ConfigType = configType;
		}
	}
}
