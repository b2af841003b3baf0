using ScreenInStyle.Slicer.Setting;
using ScreenInStyle.UI.Contents;
using ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;
using ScreenInStyle.UI.Contents.HotkeyVM;
using ScreenInStyle.UI.Contents.MultiMonitorSyncVM;
using ScreenInStyle.UI.Contents.Slicer;
using ScreenInStyleCommon.Resources.Strings;
using static ScreenInStyleCommon.ZenlaLio.EmcTypes;

namespace ScreenInStyle.Tests.MacUI;

[Collection("emc64")]
public class PageTests : IDisposable
{
    MacUiApp app_ = null!;

    public void Dispose() => app_?.Dispose();

    static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
    }

    /// <summary>
    /// The eleven routes of AppShell.xaml, each page with the view model it binds to.
    /// </summary>
    [Theory]
    [InlineData(typeof(MainPage), typeof(MainPageViewModel))]
    [InlineData(typeof(VersionPage), typeof(VersionPageViewModel))]
    [InlineData(typeof(VolumeAndEcoPage), typeof(VolumeAndEcoPageViewModel))]
    [InlineData(typeof(ColorAdjustPage), typeof(ColorAdjustPageViewModel))]
    [InlineData(typeof(HotkeyPage), typeof(HotkeyPageViewModel))]
    [InlineData(typeof(LayoutSelectionPage), typeof(LayoutSelectionPageViewModel))]
    [InlineData(typeof(LayoutSettingPage), typeof(LayoutSettingPageViewModel))]
    [InlineData(typeof(MyColorSettingPage), typeof(MyColorSettingPageViewModel))]
    [InlineData(typeof(SlicerPage), typeof(SlicerPageViewModel))]
    [InlineData(typeof(AutoColorModePage), typeof(AutoColorModePageViewModel))]
    [InlineData(typeof(MultiMonitorSyncPage), typeof(MultiMonitorSyncPageViewModel))]
    public async Task EachRoutePageIsCreatedWithItsViewModel(Type page, Type view_model)
    {
        app_ = await MacUiApp.Start();

        var created = (Page)app_.Services.GetService(page)!;

        Assert.IsType(view_model, created.BindingContext);
    }

    [Fact]
    public async Task MainPageListsBothMonitors()
    {
        app_ = await MacUiApp.Start();

        var view_model = (MainPageViewModel)app_.Get<MainPage>().BindingContext;

        Assert.Equal(["EV2760 (A0000001)", "EV3895 (B0000002)"], view_model.Monitors.Select(x => x.Monitor.IdentifiableName));
        Assert.Equal("EV2760 (A0000001)", view_model.SelectedMonitor?.Monitor.IdentifiableName);
    }

    [Fact]
    public async Task MainPageKeepsRestrictedMenusClosed()
    {
        app_ = await MacUiApp.Start();
        var restrictions = app_.Mac.Settings.MenuRestrictions;
        restrictions.Slicer = true;
        restrictions.ColorAdjust = true;

        var view_model = (MainPageViewModel)app_.Get<MainPage>().BindingContext;

        Assert.Equal((false, true), (view_model.NavigateCommand.CanExecute("//Slicer"), view_model.NavigateCommand.CanExecute("//Hotkey")));
        Assert.Equal((false, true), (view_model.NavigateWithMonitorCommand.CanExecute("//ColorAdjust"), view_model.NavigateWithMonitorCommand.CanExecute("//VolumeAndEco")));
    }

    [Fact]
    public async Task ColorAdjustPageChangesColorModeAndBrightness()
    {
        app_ = await MacUiApp.Start();
        var monitor = app_.Monitors[0];
        var view_model = (ColorAdjustPageViewModel)app_.Get<ColorAdjustPage>().BindingContext;
        view_model.ApplyQueryAttributes(new Dictionary<string, object> { ["Monitor"] = monitor });
        await Until(() => view_model.ColorModes.Count > 0);

        view_model.CurrentColorMode = view_model.ColorModes.Single(x => x.Mode == FineContrast.Movie);
        await Until(() => monitor.FineContrast == FineContrast.Movie && view_model.BrightnessAdjustable);
        // The page shows the brightness in percent.
        view_model.CurrentBrightness = 50;
        await Until(() => Math.Abs(monitor.BrightnessPercentage - 0.5) < 0.01);

        Assert.Equal(FineContrast.Movie, monitor.FineContrast);
        Assert.Equal(0.5, monitor.BrightnessPercentage, 2);
    }

    [Fact]
    public async Task VolumeAndEcoPageSetsTheVolume()
    {
        app_ = await MacUiApp.Start();
        var monitor = app_.Monitors[1];
        var view_model = (VolumeAndEcoPageViewModel)app_.Get<VolumeAndEcoPage>().BindingContext;
        view_model.ApplyQueryAttributes(new Dictionary<string, object> { ["Monitor"] = monitor });

        view_model.CurrentVolume = 17;
        await Until(() => monitor.Volume == 17);
        await view_model.OkCommand.ExecuteAsync(null);

        Assert.Equal(17u, monitor.Volume);
        Assert.Equal(["//MainPage"], app_.Routes);
    }

    /// <summary>
    /// The settings file read afresh.
    /// </summary>
    async Task<AppSettings.AppSettings> StoredSettings()
    {
        var stored = new AppSettings.AppSettingsService(Path.Combine(app_.Mac.Directory, "settings.json"), Path.Combine(app_.Mac.Directory, "menu_restrictions.json"));
        await stored.Load();
        return stored.Settings;
    }

    [Fact]
    public async Task MultiMonitorSyncPageStoresTheChosenSettings()
    {
        app_ = await MacUiApp.Start();
        var view_model = (MultiMonitorSyncPageViewModel)app_.Get<MultiMonitorSyncPage>().BindingContext;
        view_model.EnterCommand.Execute(null);

        view_model.SyncBrightness = true;
        view_model.SyncGamma = true;
        await view_model.OkCommand.ExecuteAsync(null);

        var stored = (await StoredSettings()).MultiMonitorSync;
        Assert.Equal((false, true, false, false, true, false),
            (stored.SyncColorMode, stored.SyncBrightness, stored.SyncContrast, stored.SyncColorTemperature, stored.SyncGamma, stored.SyncAutoEcoView));
    }

    [Fact]
    public async Task MyColorSettingPageStoresTheImportedSettings()
    {
        app_ = await MacUiApp.Start();
        var view_model = (MyColorSettingPageViewModel)app_.Get<MyColorSettingPage>().BindingContext;
        view_model.EnterCommand.Execute(null);

        view_model.Enabled = true;
        view_model.SelectedMonitor = view_model.Monitors.Single(x => x.Monitor.Serial == "B0000002");
        view_model.ImportCommand.Execute(null);
        await view_model.OkCommand.ExecuteAsync(null);

        var stored = (await StoredSettings()).MyColor;
        Assert.True(stored.Enabled);
        Assert.Equal(("EV3895", "B0000002", 60u), (stored.Configuration?.Product, stored.Configuration?.Serial, stored.Configuration?.Brightness));
    }

    [Fact]
    public async Task SlicerPageRegistersALayoutPerMonitor()
    {
        app_ = await MacUiApp.Start();
        var view_model = (SlicerPageViewModel)app_.Get<SlicerPage>().BindingContext;
        void Register(ConfigType target, string product, int layout)
        {
            view_model.SelectedMonitor = view_model.Monitors.Single(x => x.ConfigType == target && x.Monitor.Product == product);
            view_model.SelectedLayout = view_model.Layouts[layout];
            view_model.RegisterCommand.Execute(null);
        }

        Register(ConfigType.Specific, "EV2760", 0);
        Register(ConfigType.Specific, "EV3895", 1);
        Register(ConfigType.Product, "EV3895", 2);
        Register(ConfigType.Specific, "EV2760", 1);
        view_model.SelectedRegisteredSetting = view_model.RegisteredSettings.Single(x => x.Monitor.Serial == "B0000002");
        view_model.RemoveCommand.Execute(null);

        // The page opened again lists what stays registered.
        var reopened = (SlicerPageViewModel)app_.Get<SlicerPage>().BindingContext;
        Assert.Equal([(string.Format(AppStrings.allSerialNumberProductName, "EV3895"), view_model.Layouts[2].Name), ("EV2760 (A0000001)", view_model.Layouts[1].Name)],
            reopened.RegisteredSettings.Select(x => (x.DisplayMonitorName, x.LayoutItem.Name)));
    }

    [Fact]
    public async Task HotkeyPageRegistersANewHotkey()
    {
        app_ = await MacUiApp.Start();
        var view_model = (HotkeyPageViewModel)app_.Get<HotkeyPage>().BindingContext;
        view_model.EnterCommand.Execute(null);

        view_model.HotkeyEnabled = true;
        view_model.SelectedMonitor = view_model.Monitors.First(x => !x.IsAny && x.Monitor.Serial == "A0000001");
        view_model.SelectedHotkeyType = view_model.HotkeyTypes.Single(x => x.Type == HotkeyPageViewModel.HotkeyType.ColorMode);
        view_model.SelectedColorMode = view_model.ColorModes.Single(x => x.Value == (uint)FineContrast.Movie);
        await view_model.RegisterCommand.ExecuteAsync(null);
        await view_model.OkCommand.ExecuteAsync(null);

        var stored = (await StoredSettings()).Hotkey;
        var setting = Assert.Single(stored.Hotkeys);
        Assert.True(stored.Enabled);
        Assert.Equal((view_model.HotkeyCandidates[0].Hotkey, "A0000001"), (setting.Hotkey, setting.Target.Serial));
        Assert.Equal(string.Format(ScreenInStyleCommon.Resources.Strings.AppStrings.hotkeyDetailColorMode, "Movie"), Assert.Single(view_model.RegisteredHotkeys).Detail);
    }
}
