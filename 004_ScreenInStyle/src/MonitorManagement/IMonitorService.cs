namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// モニタの検出・状態監視を行うサービス
	/// </summary>
	public interface IMonitorService
	{
		event EventHandler? MonitorsChanged;

		event EventHandler? ScreensChanged;

		event EventHandler<IEnumerable<ChangedState>>? MonitorStateChanged;

		IEnumerable<IGeneralMonitor> AllMonitors { get; }

		IEnumerable<IEvsatorMonitor> SupportedControllableMonitors { get; }

		Task StartMonitorDetection();

		Task RefreshScreens();

		Task ScheduleTask(Action<IEnumerable<IEvsatorMonitor>> task);

		void IgnoreObserverStateChanges(IEnumerable<IEvsatorMonitor> monitors, IEnumerable<ObserveStates> states);
	}
}
