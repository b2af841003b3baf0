namespace ScreenInStyle.MonitorManagement
{
    /// <summary> モニタインスタンスを生成するファクトリ </summary>
    internal interface IMonitorInstanceFactory
    {
        IGeneralMonitor CreateGeneralMonitor(string serial, string product, bool supported_monitor, IEnumerable<Screen> associated_screens);

        IEvsatorMonitor CreateEvsatorMonitor(string serial, string product, MonitorCapability monitor_capability, IEnumerable<Screen> associated_screens);
    }
}
