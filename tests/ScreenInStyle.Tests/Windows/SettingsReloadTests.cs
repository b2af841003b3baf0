using Newtonsoft.Json;
using ScreenInStyle.Models.Settings;

namespace ScreenInStyle.Tests.Windows;

/// <summary>
/// SettingController.deserialize resets each section, then loads config.json into it (on every page show and server
/// poll): the running controllers keep the objects they were handed and hear of a change only when a value changed.
/// </summary>
public class SettingsReloadTests
{
    [Fact]
    public void FirmwareSettingsHandedToTheControllersSeeValuesLoadedLater()
    {
        var config = new ServerSettingsConfig();
        var handedOn = config.centrallyManagedFirmwareUpdateSettings;
        var loaded = new ServerSettingsConfig();
        loaded.centrallyManagedFirmwareUpdateSettings.Enabled = true;
        loaded.centrallyManagedFirmwareUpdateSettings.RootUri = @"\\server\share\fw";

        config.init();
        config.init(loaded);

        Assert.True(handedOn.Enabled);
        Assert.Equal(@"\\server\share\fw", handedOn.RootUri);
    }

    [Fact]
    public void SlicerSettingsAnnounceALoadOnlyWhenAValueChanged()
    {
        SlicerConfig Loaded(string layoutId) => new SlicerConfig
        {
            IsEnabled = true,
            Items = { new SlicerConfigItem { Product = "EV2760", Serial = "any", LayoutId = layoutId } },
            CustomLayout = JsonConvert.DeserializeObject<List<ILayout>>(
                "[{\"type\":\"grid\",\"id\":\"custom-1\",\"rows\":[1.0],\"columns\":[0.5,0.5],\"cells\":[[0,1]]}]")!,
        };
        var config = new SlicerConfig();
        config.init(Loaded("halves"));
        var changes = 0;
        config.ConfigurationChanged += (_, _) => changes++;

        config.init(null);
        config.init(Loaded("halves"));
        Assert.Equal(0, changes);

        config.init(null);
        config.init(Loaded("custom-1"));
        Assert.Equal(1, changes);
    }

    [Fact]
    public void MousePointerSettingsAnnounceALoadOnlyWhenAValueChanged()
    {
        var config = new MPUConfig();
        config.init(new MPUConfig { WarpEnabled = true });
        var changes = 0;
        config.ConfigurationChanged += (_, _) => changes++;

        config.init(null);
        config.init(new MPUConfig { WarpEnabled = true });
        Assert.Equal(0, changes);

        config.init(null);
        config.init(new MPUConfig { WarpEnabled = true, SmoothEnabled = true });
        Assert.Equal(1, changes);
    }
}
