/*
 * Describes a picture-by-picture layout as a grid of row and column sizes plus a cell map, and
 * turns it into regions for a given rectangle by passing these lists to the shared Grid helper.
 * The same regions serve both display and editing, and Clone makes an independent copy that can be
 * changed without touching the original.
 */
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Slicer.Layout;
using System.Drawing;
using Grid = ScreenInStyle.Common.Layout.Grid;

namespace ScreenInStyle.Hotkey.Layout
{
    public class GridLayout : PbyPPinPLayout
    {
        /// <summary>
        /// Must match the "grid" identifier that PbyPPinPLayoutConverter maps back to this class,
        /// or a saved grid will not read back as a GridLayout.
        /// </summary>
        public override string Type => "grid";

        /// <summary>
        /// The derived counts are excluded from JSON so that only the raw lists are stored.
        /// </summary>
        [JsonIgnore]
        public int NumRows => Rows.Count();
        [JsonIgnore]
        public int NumColumns => Columns.Count();

        public GridLayout() : base("", new Dictionary<string, string>(), new Dictionary<string, string>())
        {
        }

        public GridLayout(Dictionary<string, string> name, List<double> rows, List<double> cols, List<List<int>> cellMap)
            : base("", new Dictionary<string, string>(), new Dictionary<string, string>())
        {
            Names = name;
            Rows = rows;
            Columns = cols;
            CellMap = cellMap;
        }

        public override Regions GetRegions(Rectangle root_region)
        {
            return Grid.GetRegions(root_region, Rows, Columns, CellMap);
        }

        public override Regions GetEditRegions(Rectangle root_region)
        {
            return GetRegions(root_region);
        }

        /// <summary>
        /// Copies every list, including each inner row of the cell map, so edits to the clone leave
        /// this layout unchanged.
        /// </summary>
        public override ILayout Clone()
        {
            return new GridLayout(
                new Dictionary<string, string>(Names),
                new List<double>(Rows),
                new List<double>(Columns),
                new List<List<int>>(CellMap.Select(x => new List<int>(x)))
            );
        }

        #region serialized fields

        [JsonProperty("rows")]
        public readonly List<double> Rows = new();

        [JsonProperty("columns")]
        public readonly List<double> Columns = new();

        [JsonProperty("cells")]
        public readonly List<List<int>> CellMap = new();

        #endregion
    }
}
