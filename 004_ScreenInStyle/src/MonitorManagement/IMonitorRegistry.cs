using System.Collections.ObjectModel;

namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// 検出したモニタの一覧
	/// </summary>
	internal interface IMonitorRegistry
	{
		event EventHandler? MonitorsChanged;

		event EventHandler? ScreensChanged;

		ReadOnlyCollection<IGeneralMonitor> AllMonitors { get; }

		ReadOnlyCollection<IEvsatorMonitor> SupportedControllableMonitors { get; }

		void FindMonitors();

		void RefreshScreens();
	}
}
