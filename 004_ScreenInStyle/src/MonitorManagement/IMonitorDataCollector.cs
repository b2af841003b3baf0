namespace ScreenInStyle.MonitorManagement
{
    /// <summary> モニタに関する情報を取得する </summary>
    public interface IMonitorDataCollector
    {
        IEnumerable<Screen> AllScreens();

        IEnumerable<(string product, string serial)> FindAllUsbMonitors();

        MonitorCapability? CollectCapabilityData(string product, string serial);
    }
}
