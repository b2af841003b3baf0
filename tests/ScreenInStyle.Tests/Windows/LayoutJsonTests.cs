using System.Drawing;
using Newtonsoft.Json;
using ScreenInStyle.Models.PbyPPinP;

namespace ScreenInStyle.Tests.Windows;

/// <summary>
/// Layouts as the capability data and config.json hold them: read by their "type", laid out on a screen.
/// </summary>
public class LayoutJsonTests
{
    private const string HalvesJson = "[{\"type\":\"grid\",\"id\":\"halves\",\"name\":{\"en\":\"Halves\"},\"rows\":[1.0],\"columns\":[0.5,0.5],\"cells\":[[0,1]]}]";

    [Fact]
    public void SlicerLayoutIsReadByTypeAndSplitsTheScreen()
    {
        var layouts = JsonConvert.DeserializeObject<List<ILayout>>(HalvesJson)!;

        var layout = Assert.IsType<ScreenInStyle.Models.Common.GridLayout>(Assert.Single(layouts));
        Assert.Equal("halves", layout.Id);
        Assert.Equal(new[] { new Rectangle(0, 0, 500, 400), new Rectangle(500, 0, 500, 400) },
            layout.GetRegions(new Rectangle(0, 0, 1000, 400)).ToArray());
    }

    [Fact]
    public void CustomLayoutKeepsIdAndTypeWhenWrittenAndReadAgain()
    {
        var layouts = JsonConvert.DeserializeObject<List<ILayout>>(HalvesJson)!;

        var again = JsonConvert.DeserializeObject<List<ILayout>>(JsonConvert.SerializeObject(layouts))!;

        var layout = Assert.IsType<ScreenInStyle.Models.Common.GridLayout>(Assert.Single(again));
        Assert.Equal("halves", layout.Id);
        Assert.Equal("Halves", layout.Names["en"]);
        Assert.Equal(2, layout.GetRegions(new Rectangle(0, 0, 1000, 400)).Count());
    }

    [Theory]
    [InlineData("[{\"type\":\"canvas\",\"id\":\"x\"}]")]
    [InlineData("[{\"id\":\"x\"}]")]
    public void SlicerLayoutOfUnknownTypeIsRefused(string json)
    {
        Assert.Throws<JsonReaderException>(() => JsonConvert.DeserializeObject<List<ILayout>>(json));
    }

    [Fact]
    public void PbyPPinPPresetsAreReadByTypeWithTheirMonitorValues()
    {
        const string json = "[" +
            "{\"type\":\"grid\",\"id\":\"pbyp\",\"displayMode\":1,\"layout\":2,\"rows\":[1.0],\"columns\":[0.5,0.5],\"cells\":[[0,1]]}," +
            "{\"type\":\"canvas\",\"id\":\"pinp\",\"displayMode\":2,\"layout\":0,\"pinpWindowPos\":3,\"cells\":[0,1]," +
            "\"boxes\":[[0,0,1,1],[0.75,0.75,0.25,0.25]],\"boxesEdit\":[[0,0,1,1],[0.5,0.5,0.5,0.5]]}]";

        var presets = JsonConvert.DeserializeObject<List<PbyPPinPLayout>>(json)!;

        Assert.Collection(presets,
            grid =>
            {
                Assert.Equal(("pbyp", "grid", 1u, 2u, (uint?)null), (grid.Id, grid.Type, grid.DisplayMode, grid.Layout, grid.PinPWindowPos));
            },
            canvas =>
            {
                Assert.Equal(("pinp", "canvas", 2u, 0u, (uint?)3), (canvas.Id, canvas.Type, canvas.DisplayMode, canvas.Layout, canvas.PinPWindowPos));
                Assert.Equal(new Rectangle(200, 100, 200, 100), canvas.GetEditRegions(new Rectangle(0, 0, 400, 200)).Last());
            });
    }
}
