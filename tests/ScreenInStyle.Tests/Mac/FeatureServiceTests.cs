using ScreenInStyle.AutoColorMode;
using ScreenInStyle.AutoColorMode.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MultiMonitorSync;
using ScreenInStyle.MyColor;
using ScreenInStyle.Notification;
using static ScreenInStyleCommon.ZenlaLio.EmcTypes;

namespace ScreenInStyle.Tests.Mac;

[Collection("emc64")]
public class FeatureServiceTests : IDisposable
{
    readonly MacMonitors mac_ = new();

    public void Dispose() => mac_.Dispose();

    static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
    }

    [Fact]
    public async Task MultiMonitorSyncCopiesABrightnessChangeToTheOtherMonitor()
    {
        var (monitor_service, monitors) = await mac_.StartMonitorService(TimeSpan.FromMilliseconds(100));
        mac_.Settings.Settings.MultiMonitorSync.SyncBrightness = true;
        var sync = new MultiMonitorSyncService(monitor_service, mac_.Settings, new ServiceSuppressChecker(), System.Reactive.Concurrency.Scheduler.Default);
        sync.Start();
        await Task.Delay(300);

        monitors[0].Brightness = 150;
        await Until(() => monitors[1].Brightness != 60);
        sync.Stop();
        monitor_service.Stop();

        Assert.Equal((150u, 150u), (monitors[0].Brightness, monitors[1].Brightness));
    }

    class ActiveApps : IAppMonitor
    {
        public event EventHandler<RunningApp>? ActiveAppChanged;
        public IEnumerable<RunningApp> GetRunningApps() => [];
        public void Activate(RunningApp app) => ActiveAppChanged?.Invoke(this, app);
    }

    [Theory]
    [InlineData("com.example.viewer", FineContrast.Movie)]
    [InlineData("com.example.other", FineContrast.Text)]
    public async Task AutoColorModeAppliesTheModeOfTheActivatedApp(string identifier, FineContrast expected)
    {
        var (monitor_service, monitors) = await mac_.StartMonitorService();
        monitor_service.Stop();
        var settings = mac_.Settings.Settings.AutoColorMode;
        settings.Enabled = true;
        settings.DefaultColorModeEnabled = true;
        settings.DefaultColorMode = FineContrast.Text;
        settings.RegisteredApps.Add(new RegisteredApp(new RunningApp("com.example.viewer", "Viewer"), FineContrast.Movie));
        var apps = new ActiveApps();
        var service = new AutoColorModeService(monitor_service, mac_.Settings, apps, new ServiceSuppressChecker());
        service.Start();

        apps.Activate(new RunningApp(identifier, "App"));
        await Until(() => monitors.All(x => x.FineContrast == expected));
        service.Stop();

        Assert.All(monitors, x => Assert.Equal(expected, x.FineContrast));
    }

    [Fact]
    public async Task MyColorAppliesTheSavedColourSettingsToTheMonitors()
    {
        var (monitor_service, monitors) = await mac_.StartMonitorService();
        monitor_service.Stop();
        monitors[0].FineContrast = FineContrast.Movie;
        monitors[0].Brightness = 120;
        mac_.Settings.Settings.MyColor.Configuration = MyColorConfiguration.CreateFrom(monitors[0]);
        mac_.Settings.Settings.MyColor.Enabled = true;
        monitors[0].FineContrast = FineContrast.User1;
        monitors[0].Brightness = 40;
        var notifications = new Notifications();
        var collector = new MonitorDataCollector();
        var service = new MyColorService(monitor_service, new ServiceSuppressChecker(),
            new MonitorCapabilityService(new(AppConstants.BuiltinMonitorCapabilityDataResourceName, Path.Combine(mac_.Directory, "collected.json")), collector),
            mac_.Settings, notifications);

        service.ApplySettings(false);
        await MacMonitors.Drain(monitor_service);

        Assert.All(monitors, x => Assert.Equal((FineContrast.Movie, 120u), (x.FineContrast, x.Brightness)));
        Assert.Empty(notifications.Shown);
    }
}
