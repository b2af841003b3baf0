using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MyColor;
using ScreenInStyle.Tests.Mac;
using ScreenInStyle.UI;

namespace ScreenInStyle.Tests.MacStart;

/// <summary>
/// The menu-bar icon's items as ScreenInStyleMain joins them. The menu itself is AppKit's (no Objective-C runtime
/// here), so the test raises the events that its items raise.
/// </summary>
[Collection("emc64")]
public class TrayMenuTests : IDisposable
{
    readonly MacMonitors mac_ = new();

    public void Dispose() => mac_.Dispose();

    sealed class Windows : IWindowService
    {
        public int MainWindowOpened { get; private set; }
        public void OpenMainWindow() => MainWindowOpened++;
        public void OpenWindow(Window window) { }
        public void CloseWindow(Window window) { }
        public Window CreateMainWindow() => throw new NotSupportedException();
        public Window? GetMainWindow() => null;
        public void SetMainWindowFrontMost(bool front_most) { }
    }

    /// <summary>
    /// The application's host: records that it was told to terminate.
    /// </summary>
    sealed class Host() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, Host>(),
        new CommandMapper<IApplication, Host> { ["Terminate"] = (host, _, _) => host.Terminated = true })
    {
        public bool Terminated { get; private set; }
        protected override object CreatePlatformElement() => new();
    }

    static void Click(TrayService tray, string item)
        => ((EventHandler?)typeof(TrayService).GetField(item, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(tray))!
            .Invoke(tray, EventArgs.Empty);

    [Fact]
    public async Task OpenApplyMyColorAndExitReachTheirJobs()
    {
        var (monitor_service, monitors) = await mac_.StartMonitorService();
        monitor_service.Stop();
        monitors[0].Brightness = 120;
        mac_.Settings.Settings.MyColor.Configuration = MyColorConfiguration.CreateFrom(monitors[0]);
        mac_.Settings.Settings.MyColor.Enabled = true;
        monitors[0].Brightness = 40;
        var mycolor = new MyColorService(monitor_service, new ServiceSuppressChecker(),
            new MonitorCapabilityService(new(AppConstants.BuiltinMonitorCapabilityDataResourceName, Path.Combine(mac_.Directory, "collected.json")), new MonitorDataCollector()),
            mac_.Settings, new Notifications());
        var tray = new TrayService();
        var windows = new Windows();
        _ = new ScreenInStyleMain(mac_.Settings, tray, windows, mycolor, [tray]);
        var host = new Host();
        host.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        Application.Current = new Application { Handler = host };

        Click(tray, nameof(TrayService.OpenWindowRequested));
        Click(tray, nameof(TrayService.RunMyColorRequested));
        await MacMonitors.Drain(monitor_service);
        Click(tray, nameof(TrayService.ExitRequested));

        Assert.Equal(1, windows.MainWindowOpened);
        Assert.All(monitors, x => Assert.Equal(120u, x.Brightness));
        Assert.True(host.Terminated);
    }
}
