using ScreenInStyle.Models.Settings;

namespace ScreenInStyle.Tests.Windows;

/// <summary>
/// Which monitors a Slicer setting of config.json applies to.
/// </summary>
public class SlicerConfigItemTests
{
    [Theory]
    [InlineData("any", "S1", "EV2760", "S9", ConfigType.All, true)]
    [InlineData("EV2760", "ANY", "EV2760", "S9", ConfigType.Product, true)]
    [InlineData("EV2760", "any", "EV2460", "S9", ConfigType.Product, false)]
    [InlineData("EV2760", "S1", "EV2760", "S1", ConfigType.Specific, true)]
    [InlineData("EV2760", "S1", "EV2760", "s1", ConfigType.Specific, false)]
    public void AppliesByModelAndSerial(string model, string serial, string product, string monitorSerial, ConfigType type, bool applies)
    {
        var item = new SlicerConfigItem { Product = model, Serial = serial, LayoutId = "halves" };

        Assert.Equal(type, item.Type);
        Assert.Equal(applies, item.IsApplicableFor(product, monitorSerial));
    }
}
