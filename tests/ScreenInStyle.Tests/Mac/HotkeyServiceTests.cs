using ScreenInStyle.Common;
using ScreenInStyle.Hotkey;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.SystemUtils;
using ScreenInStyle.UI.Contents.HotkeyOsd;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Tests.Mac;

[Collection("emc64")]
public class HotkeyServiceTests : IDisposable
{
    readonly MacMonitors mac_ = new();

    public void Dispose() => mac_.Dispose();

    /// <summary>
    /// The OS hotkey registration (Carbon) in place of HotkeyRegistry: registered keys are kept
    /// and a press is raised by the test.
    /// </summary>
    class PressedKeys : IHotkeyRegistry
    {
        readonly List<RegisteredHotkey> registered_ = [];
        public event EventHandler<HotkeyEventData>? HotkeyPressed;
        public IReadOnlyCollection<RegisteredHotkey> RegisteredHotkeys => registered_;
        public void Initialize() { }
        public void Terminate() { }
        public RegisteredHotkey RegisterHotkey(Hotkey.Hotkey hotkey)
        {
            var registered = new RegisteredHotkey(hotkey, new NoNativeData());
            registered_.Add(registered);
            return registered;
        }
        public void UnregisterAll() => registered_.Clear();
        public void UnregisterHotkey(RegisteredHotkey registered_hotkey) => registered_.Remove(registered_hotkey);
        public void Press(Hotkey.Hotkey hotkey) => HotkeyPressed?.Invoke(this, new HotkeyEventData(registered_.Single(x => x.Hotkey == hotkey)));
        record NoNativeData : INativeHotkeyData;
    }

    class Cursor(System.Drawing.Point position) : IMouse
    {
        public System.Drawing.Point Position { get; set; } = position;
    }

    class Osd : IOsdManager
    {
        public List<(OsdType, int)> Shown { get; } = [];
        public void ShowOsd(OsdType type, int display_value, double slicer_percentage, TimeSpan display_duration, Screen target_screen) => Shown.Add((type, display_value));
        public void HideOsd() { }
    }

    [Theory]
    [InlineData(Modifiers.None, 90u)]
    [InlineData(Modifiers.Alt | Modifiers.Shift, 82u)]
    public async Task BrightnessUpKeyRaisesTheMonitorUnderTheCursorByItsStep(Modifiers modifiers, uint expected)
    {
        var (monitor_service, monitors) = await mac_.StartMonitorService();
        monitor_service.Stop();
        mac_.Settings.Settings.Hotkey.Enabled = true;
        mac_.Settings.Settings.Hotkey.SpecialHotkeys.BrightnessAdjustmentEnabled = true;
        var keys = new PressedKeys();
        var osd = new Osd();
        var hotkeys = new HotkeyService(monitor_service, keys, new ServiceSuppressChecker(), mac_.Settings,
            new SystemAudio(new MonitorDataCollector()), new Cursor(new(100, 100)), osd, new TimeoutTimer());

        hotkeys.Start();
        keys.Press(new Hotkey.Hotkey(Keys.SpecialBrightnessUp, modifiers));
        await MacMonitors.Drain(monitor_service);
        hotkeys.Stop();

        Assert.Equal((expected, 60u), (monitors[0].Brightness, monitors[1].Brightness));
        Assert.Equal([(OsdType.Brightness, (int)(expected / 2))], osd.Shown);
    }
}
