namespace ScreenInStyle.MonitorManagement
{
  /// <summary>
  /// モニタの状態変化を監視する
  /// </summary>
  internal interface IMonitorStateObserver
  {
    event EventHandler<IEnumerable<ChangedState>> MonitorStateChanged;

    void Start();

    void Stop();

    void SetObserveMonitors(IEnumerable<IEvsatorMonitor> observe_monitors);

    void IgnoreStateChanges(IEnumerable<IEvsatorMonitor> monitors, IEnumerable<ObserveStates> states);
  }
}
