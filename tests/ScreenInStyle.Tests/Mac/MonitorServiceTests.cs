namespace ScreenInStyle.Tests.Mac;

[Collection("emc64")]
public class MonitorServiceTests : IDisposable
{
    readonly MacMonitors mac_ = new();

    public void Dispose() => mac_.Dispose();

    [Fact]
    public async Task DetectsBothMonitorsAsSupportedAndABrightnessReadsBack()
    {
        var (service, monitors) = await mac_.StartMonitorService();
        service.Stop();

        Assert.Equal(["EV2760 (A0000001)", "EV3895 (B0000002)"], monitors.Select(x => x.IdentifiableName));
        Assert.All(monitors, x => Assert.True(x.IsSupported && x.IsEvsatorMonitor && x.AssociatedScreens.Count == 1));

        monitors[0].Brightness = 120;
        Assert.Equal(120u, monitors[0].Brightness);
        Assert.Equal(60u, monitors[1].Brightness);
    }
}
