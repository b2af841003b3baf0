using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using ScreenInStyle.Device;
using ScreenInStyle.Device.Platform;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Tests.ZenlaLio;

namespace ScreenInStyle.Tests.Mac;

/// <summary>
/// Two stand-in monitors (models listed in Capabilities/monitors.json), settings in a temporary
/// folder and the program's MonitorService over them, built as AppServices builds it.
/// </summary>
public sealed class MacMonitors : IDisposable
{
    public const string MonitorA = "serial=A0000001 product=EV2760 display_id=10 ports=DP1,HDMI1 modes=22,0,2 brightness=80";
    public const string MonitorB = "serial=B0000002 product=EV3895 display_id=11 x=1920 ports=DP1,DP2 modes=22,2,0 brightness=60";

    readonly string monitors_ = Emc64Setting.Use(MonitorA, MonitorB);

    public string Directory { get; } = System.IO.Directory.CreateTempSubdirectory("mac-tests").FullName;

    public AppSettingsService Settings { get; }

    public MacMonitors()
    {
        AppPackage.Use();
        Settings = new AppSettingsService(Path.Combine(Directory, "settings.json"), Path.Combine(Directory, "menu_restrictions.json"));
        Settings.Load().Wait();
    }

    /// <summary>
    /// The state observer polls every <paramref name="observer_interval"/> (the program: 5 s).
    /// </summary>
    internal MonitorService CreateMonitorService(TimeSpan? observer_interval = null)
    {
        var collector = new MonitorDataCollector();
        var capability = new MonitorCapabilityService(new(AppConstants.BuiltinMonitorCapabilityDataResourceName, Path.Combine(Directory, "collected_capabilities.json")), collector);
        return new MonitorService(
            new DeviceMonitor(new DeviceChangeDetector(new WatchDeviceInfo(1389))),
            new MonitorRegistry(collector, capability, Settings, new MonitorInstanceFactory()),
            new MonitorStateObserver(new IntervalTimer(observer_interval ?? TimeSpan.FromSeconds(5))));
    }

    /// <summary>
    /// A detected MonitorService; its monitors ordered by serial.
    /// </summary>
    internal async Task<(MonitorService Service, List<IEvsatorMonitor> Monitors)> StartMonitorService(TimeSpan? observer_interval = null)
    {
        var service = CreateMonitorService(observer_interval);
        await service.StartMonitorDetection();
        return (service, service.SupportedControllableMonitors.OrderBy(x => x.Serial).ToList());
    }

    /// <summary>
    /// Waits until the tasks queued on the monitor service before this call have run.
    /// </summary>
    internal static Task Drain(IMonitorService service) => service.ScheduleTask(_ => { });

    public void Dispose()
    {
        File.Delete(monitors_);
        System.IO.Directory.Delete(Directory, true);
    }
}
