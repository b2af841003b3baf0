using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Slicer.Layout;
using System.Drawing;
using ScreenInStyle.Hotkey.Layout;

namespace ScreenInStyle.Models.PbyPPinP
{
    /// <summary>
    /// Free-box PbyP/PinP layout of the Mac program ("canvas" in app.json): each box is
    /// [left, top, width, height] in fractions of the root region.
    /// </summary>
    public class CanvasLayout : PbyPPinPLayout
    {
        public override string Type => "canvas";

        public CanvasLayout() : base("", new Dictionary<string, string>(), new Dictionary<string, string>())
        {
        }

        public CanvasLayout(Dictionary<string, string> name, List<int> cellMap, List<List<double>> boxMap, List<List<double>> boxEditMap)
            : base("", new Dictionary<string, string>(), new Dictionary<string, string>())
        {
            Names = name;
            CellMap = cellMap;
            BoxMap = boxMap;
            BoxEditMap = boxEditMap;
        }

        public override Regions GetRegions(Rectangle root_region)
        {
            return Canvas.GetRegions(root_region, BoxMap);
        }

        public override Regions GetEditRegions(Rectangle root_region)
        {
            return Canvas.GetRegions(root_region, BoxEditMap);
        }

        public override ILayout Clone()
        {
            return new CanvasLayout(
                new Dictionary<string, string>(Names),
                new List<int>(CellMap),
                new List<List<double>>(BoxMap.Select(x => new List<double>(x))),
                new List<List<double>>(BoxEditMap.Select(x => new List<double>(x)))
            );
        }

        #region serialized fields

        [JsonProperty("cells")]
        public readonly List<int> CellMap = new();

        [JsonProperty("boxes")]
        public readonly List<List<double>> BoxMap = new();

        [JsonProperty("boxesEdit")]
        public readonly List<List<double>> BoxEditMap = new();

        #endregion
    }
}
