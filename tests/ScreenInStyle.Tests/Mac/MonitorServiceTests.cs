using ScreenInStyle.AppSettings;
using ScreenInStyle.Common;
using ScreenInStyle.Device;
using ScreenInStyle.Device.Platform;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Tests.ZenlaLio;

namespace ScreenInStyle.Tests.Mac;

[Collection("emc64")]
public class MonitorServiceTests : IDisposable
{
    // Two monitors of models listed in Capabilities/monitors.json.
    readonly string monitors_ = Emc64Setting.Use(
        "serial=A0000001 product=EV2760 display_id=10 ports=DP1,HDMI1 modes=22,0,2 brightness=80",
        "serial=B0000002 product=EV3895 display_id=11 x=1920 ports=DP1,DP2 modes=22,2 brightness=60");
    readonly string dir_ = Directory.CreateTempSubdirectory("mac-monitors").FullName;

    public void Dispose()
    {
        File.Delete(monitors_);
        Directory.Delete(dir_, true);
    }

    /// <summary>
    /// MonitorService built as AppServices builds it.
    /// </summary>
    MonitorService CreateMonitorService(IAppSettingsService settings)
    {
        AppPackage.Use();
        var collector = new MonitorDataCollector();
        var capability = new MonitorCapabilityService(new(AppConstants.BuiltinMonitorCapabilityDataResourceName, Path.Combine(dir_, "collected_capabilities.json")), collector);
        return new MonitorService(
            new DeviceMonitor(new DeviceChangeDetector(new WatchDeviceInfo(1389))),
            new MonitorRegistry(collector, capability, settings, new MonitorInstanceFactory()),
            new MonitorStateObserver(new IntervalTimer(TimeSpan.FromSeconds(5))));
    }

    [Fact]
    public async Task DetectsBothMonitorsAsSupportedAndABrightnessReadsBack()
    {
        var settings = new AppSettingsService(Path.Combine(dir_, "settings.json"), Path.Combine(dir_, "menu_restrictions.json"));
        await settings.Load();
        var service = CreateMonitorService(settings);

        await service.StartMonitorDetection();
        service.Stop();

        var monitors = service.SupportedControllableMonitors.OrderBy(x => x.Serial).ToList();
        Assert.Equal(["EV2760 (A0000001)", "EV3895 (B0000002)"], monitors.Select(x => x.IdentifiableName));
        Assert.All(monitors, x => Assert.True(x.IsSupported && x.IsEvsatorMonitor && x.AssociatedScreens.Count == 1));

        monitors[0].Brightness = 120;
        Assert.Equal(120u, monitors[0].Brightness);
        Assert.Equal(60u, monitors[1].Brightness);
    }
}
