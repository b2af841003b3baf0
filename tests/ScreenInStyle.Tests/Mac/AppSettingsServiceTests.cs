using ScreenInStyle.AppSettings;
using ScreenInStyle.AutoColorMode;
using ScreenInStyle.AutoColorMode.Setting;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.MyColor;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.Slicer.Setting;
using static ScreenInStyleCommon.ZenlaLio.EmcTypes;

namespace ScreenInStyle.Tests.Mac;

public class AppSettingsServiceTests : IDisposable
{
    readonly string dir_ = Directory.CreateTempSubdirectory("mac-settings").FullName;

    public void Dispose() => Directory.Delete(dir_, true);

    // The app data folder ("Screen InStyle") is not there before the first save.
    AppSettingsService NewService() => new(Path.Combine(dir_, "Screen InStyle", "settings.json"), Path.Combine(dir_, "menu_restrictions.json"));

    [Fact]
    public async Task SettingsRoundTripThroughSettingsJson()
    {
        var service = NewService();
        await service.Load();
        var settings = service.Settings;
        settings.General.AutomaticallyCheckForUpdates = false;
        settings.Hotkey.Enabled = true;
        settings.Hotkey.Hotkeys.Add(new HotkeySetting(new Hotkey.Hotkey(Keys.D1, Modifiers.Ctrl | Modifiers.Alt), new HotkeyActionColorMode(FineContrast.Movie), new MonitorIdentifier("A0000001", "EV2760")));
        settings.MultiMonitorSync.SyncBrightness = true;
        settings.Slicer.LayoutSettings.Add(new LayoutSetting("two", new MonitorIdentifier("any", "EV2760")));
        settings.Slicer.CustomLayouts.Add(new GridLayout("two", new() { ["en"] = "Two" }, [1], [0.5, 0.5], [[0, 1]]));
        settings.AutoColorMode.RegisteredApps.Add(new RegisteredApp(new RunningApp("com.example.viewer", "Viewer"), FineContrast.sRGB));
        // A monitor without auto eco view details stores them as null.
        settings.MyColor.Configuration = new MyColorConfiguration("EV2760", "A0000001", FineContrast.sRGB, 50, 100, null, null, null, new AutoEcoViewSettings(MonitorManagement.Condition.On, null!), null!, null, null, null, default);
        await service.Store();

        var loaded = NewService();
        await loaded.Load();
        var read = loaded.Settings;

        Assert.False(read.General.AutomaticallyCheckForUpdates);
        Assert.True(read.Hotkey.Enabled);
        var hotkey = Assert.Single(read.Hotkey.Hotkeys);
        Assert.Equal((new Hotkey.Hotkey(Keys.D1, Modifiers.Ctrl | Modifiers.Alt), new HotkeyActionColorMode(FineContrast.Movie), "A0000001", "EV2760"),
            (hotkey.Hotkey, (HotkeyActionColorMode)hotkey.Action, hotkey.Target.Serial, hotkey.Target.Product));
        Assert.True(read.MultiMonitorSync.SyncBrightness);
        Assert.False(read.MultiMonitorSync.SyncGamma);
        Assert.Equal(ConfigType.Product, Assert.Single(read.Slicer.LayoutSettings).Type);
        var layout = Assert.IsType<GridLayout>(Assert.Single(read.Slicer.CustomLayouts));
        Assert.Equal(("two", "Two", "0.5 0.5"), (layout.Id, layout.Names["en"], string.Join(" ", layout.Columns)));
        Assert.Equal(new RegisteredApp(new RunningApp("com.example.viewer", "Viewer"), FineContrast.sRGB), Assert.Single(read.AutoColorMode.RegisteredApps));
        Assert.Equal(new AutoEcoViewSettings(MonitorManagement.Condition.On, null!), read.MyColor.Configuration?.AutoEcoViewSetting);
    }

    [Theory]
    [InlineData("{ \"General\": { \"AllowUseCompatibilityMode\": false }, \"Hotkey\": { \"Hotkeys\": [ { \"Hotkey\": { \"Key\": 31, \"Modifiers\": 1 }, \"Action\": { \"$type\": \"InputPort\", \"Port\": 300, \"InputPortScreen\": null }, \"Target\": { \"Serial\": \"A0000001\", \"Product\": \"EV2760\" } } ] } }", true)]
    [InlineData("{ \"General\": { \"AllowUseCompatibilityMode\": false } }", false)]
    [InlineData("{ not json", false)]
    public async Task LoadTurnsOnCompatibilityModeOnlyForHotkeysThatNeedIt(string json, bool expected)
    {
        Directory.CreateDirectory(Path.Combine(dir_, "Screen InStyle"));
        File.WriteAllText(Path.Combine(dir_, "Screen InStyle", "settings.json"), json);
        var service = NewService();
        await service.Load();

        Assert.Equal(expected, service.Settings.General.AllowUseCompatibilityMode);
        Assert.False(service.MenuRestrictions.Hotkey);
    }
}
