using Xunit;
using ZenlaLio;
using ZenlaLio.MInfo2;
using static ScreenInStyleCommon.ZenlaLio.EmcTypes;
using static ZenlaLio.Emc;

namespace ScreenInStyle.Tests.ZenlaLio;

[Collection("emc64")]
public class EmcTests : IDisposable
{
    // Two products with their own ranges, ports and functions; the second has no audio and no
    // split-display settings.
    const string MonitorA = "serial=A0000001 product=EV2760 product_code=0x1234 display_id=10 ports=DP1,HDMI1,DSUB1 "
        + "modes=22,0,2,4,8 contrast_range=0-100 gain_range=0-255 split_layouts=0,3,1,0,0";
    const string MonitorB = "serial=B0000002 product=EV3895 product_code=0x5678 display_id=11 x=1920 width=3840 height=2160 "
        + "rotation=90 ports=DP1,DP2,HDMI1 modes=22,23,2 contrast_range=20-80 gain_range=0-1023 gain=1023,1023,1023 "
        + "split_layouts=0,1,7,1,1 lacks=audio,splitsettings";

    readonly string monitors_ = Emc64Setting.Use(MonitorA, MonitorB);

    public void Dispose() => File.Delete(monitors_);

    [Fact]
    public void FindsBothMonitorsAndTheirScreens()
    {
        Emc.CtrlRelease();
        var count = Emc.CtrlFind(EmCtrlCommunicationPass.USB, 1);
        var found = Enumerable.Range(0, (int)count).AsParallel().Select(i => Emc.GetSerialProduct((uint)i)).OrderBy(x => x.Serial).ToList();

        Assert.Equal([("A0000001", "EV2760"), ("B0000002", "EV3895")], found);
        var screens = MiScreen.AllScreens().OrderBy(x => x.Serial).ToList();
        Assert.Equal(found, screens.Select(x => (x.Serial, x.Product)));
        Assert.Equal((true, new MiRect(new(0, 0), new(1920, 1080)), Rotation.Rotation0, 0x1234u, 10u),
            (screens[0].IsPrimary, screens[0].Bounds, screens[0].ScreenRotation, screens[0].ProductCode, screens[0].DeviceIdentifier.Value));
        Assert.Equal((false, new MiRect(new(1920, 0), new(3840, 2160)), Rotation.Rotation90),
            (screens[1].IsPrimary, screens[1].Bounds, screens[1].ScreenRotation));
    }

    [Theory]
    [InlineData("A0000001", "EV2760", 0u, 100u, 255, InputPort.Hdmi1, SplitDisplayMode.PinP, FineContrast.Movie)]
    [InlineData("B0000002", "EV3895", 20u, 80u, 1023, InputPort.Dp2, SplitDisplayMode.PbyP, FineContrast.User2)]
    public void ReadsAndSetsEachMonitor(string serial, string product, uint contrast_min, uint contrast_max, int gain_max,
        InputPort port, SplitDisplayMode split_mode, FineContrast mode)
    {
        Emc.SetBrightnessForStep(serial, product, 120);
        Assert.Equal(120u, Emc.GetBrightnessForStep(serial, product));
        Emc.SetBrightnessForPercentage(serial, product, 0.25);
        Assert.Equal(50u, Emc.GetBrightnessForStep(serial, product));

        Assert.Equal((contrast_min, contrast_max, 1u), Emc.GetContrastRangeForStep(serial, product));
        Emc.SetContrastForStep(serial, product, contrast_max);
        Assert.Equal(1.0, Emc.GetContrastForPercentage(serial, product));

        Assert.Contains(mode, Emc.GetAvailableFineContrasts(serial, product));
        Emc.SetFineContrast(serial, product, mode);
        Assert.Equal(mode, Emc.GetFineContrast(serial, product));

        Assert.Equal((0, gain_max), Emc.GetGainRange(serial, product));
        var gain = new Gain((uint)gain_max, (uint)gain_max / 2, 1);
        Emc.SetGain(serial, product, gain);
        Assert.Equal(gain, Emc.GetGain(serial, product));

        Emc.SetInputPort(serial, product, port);
        Assert.Equal(port, Emc.GetInputPort(serial, product));

        Emc.SetSplitDisplayMode(serial, product, split_mode);
        Assert.Equal(split_mode, Emc.GetSplitDisplayMode(serial, product));
    }

    [Fact]
    public void RefusalsOfTheMonitorReachTheCaller()
    {
        // A function the monitor lacks.
        Assert.Equal(FunctionSupport.NotSupported, Emc.IsAudioVolumeSupporetd("B0000002", "EV3895"));
        Assert.Equal(EmError.EM_UNSUPPORTED, Assert.Throws<EmcException>(() => Emc.GetAudioVolume("B0000002", "EV3895")).Detail);
        Assert.Equal(nameof(Emc.GetSupportedSplitDisplayLayouts),
            Assert.Throws<UnsupportedCommandException>(() => Emc.GetSupportedSplitDisplayLayouts("B0000002", "EV3895")).Command);
        Assert.Equal(new Dictionary<SplitDisplayMode, SplitDisplayLayout> { [SplitDisplayMode.Single] = 0, [SplitDisplayMode.PinP] = (SplitDisplayLayout)3,
            [SplitDisplayMode.PbyP] = (SplitDisplayLayout)1, [SplitDisplayMode.Mode_3PbyP] = 0, [SplitDisplayMode.Mode_4PbyP] = 0 },
            Emc.GetSupportedSplitDisplayLayouts("A0000001", "EV2760"));

        // A value outside this monitor's range or offer, and a port it does not have.
        Assert.Equal(EmError.EM_FAILED, Assert.Throws<EmcException>(() => Emc.SetContrastForStep("B0000002", "EV3895", 90)).Detail);
        Assert.Equal(EmError.EM_FAILED, Assert.Throws<EmcException>(() => Emc.SetFineContrast("B0000002", "EV3895", FineContrast.DICOM)).Detail);
        Assert.Equal([(InputPort.Dp1, "DisplayPort"), (InputPort.Hdmi1, "HDMI")],
            Emc.GetPortNames("A0000001", "EV2760", [InputPort.Dp1, InputPort.Dp2, InputPort.Hdmi1]));

        // While one screen is shown, the active window cannot be read.
        Assert.Equal(EmError.UnsupportedInModeSkipFlagCheck,
            Assert.Throws<EmcException>(() => Emc.GetEVActiveWindow("A0000001", "EV2760")).Detail);
    }
}
