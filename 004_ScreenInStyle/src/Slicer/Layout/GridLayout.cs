using System.Collections.Immutable;
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using System.Drawing;
using Grid = ScreenInStyle.Common.Layout.Grid;
namespace ScreenInStyle.Slicer.Layout
{
    /// <summary>
    /// Represents a division based on grid-based layouts.
    /// </summary>
    public class GridLayout : GeneralLayout
    {
        /// <summary>
        /// Height of each in equal divisions.
        /// </summary>
        [JsonProperty("rows")] //For editing in editor
        public List<double> Rows { get; } = new();

        /// <summary>
        /// Width of each column in equal divisions.
        /// </summary>
        [JsonProperty("columns")] //For editing in editor
        public List<double> Columns { get; } = new();

        /// <summary>
        /// Number of the rows.
        /// </summary>
        [JsonIgnore] //Won't appear in JSON file
        public int NumRows { get => Rows.Count(); }

        /// <summary>
        /// Number of the columns.
        /// </summary>
        [JsonIgnore]
        public int NumColumns { get => Columns.Count(); }

        /// <summary>
        /// A map that represents which area each region occupies.
        /// </summary>
        [JsonProperty("cells")] //For editting in editor
        public List<List<int>> CellMap { get; } = new();
        /// <summary>
        /// Constructor to create default GridLayout data.
        /// </summary>
        public GridLayout() : base(new Dictionary<string, string>(), "")
        {
            
        }

        /// <summary>
        /// Constructor for creating new layout.
        /// This will automatically creates an unique ID.
        /// </summary>
        /// <param name="name">Name of each language</param>
        /// <param name="rows">Percentages representing size of each row</param>
        /// <param name="cols">Percentages representing size of each column</param>
        /// <param name="cellMap">A map of cell that represents which cell occupies each area</param>
        public GridLayout(Dictionary<string, string> name, List<double> rows, List<double> cols, List<List<int>> cellMap)
        : this(Guid.NewGuid().ToString(), name, rows, cols, cellMap)
        {
        }

        /// <summary>
        /// Constructor for loading existing layout file.
        /// </summary>
        /// <param name="id">Identifier for the layout</param>
        /// <param name="name">Name of each language</param>
        /// <param name="rows">Percentages representing size of each row</param>
        /// <param name="cols">Percentages representing size of each column</param>
        /// <param name="cellMap">A map of cell that represents which cell occupies each area</param>
        public GridLayout(string id, Dictionary<string, string> name, List<double> rows, List<double> cols, List<List<int>> cellMap)
        : base(name, id)
        {
            // The lists are stored by reference, so the caller and this layout share them; Clone
            // is what makes separate copies.
            this.Names = name;
            this.Rows = rows;
            this.Columns = cols;
            this.CellMap = cellMap;
        }

        /// <summary>
        /// Calculates the layout on <paramref name="root_region"/>
        /// </summary>
        /// <param name="root_region">The region where this layout will be applied</param>
        /// <returns>Layout of Regions storing all the regions</returns>
        public override Regions GetRegions(Rectangle root_region)
        {
            // The regions are rebuilt from Rows, Columns and CellMap on every call and nothing is
            // cached, so edits to these lists show up on the next call.
            return Grid.GetRegions(root_region, this.Rows, this.Columns, this.CellMap);
        }

        /// <summary>
        /// Clone this layout data
        /// </summary>
        /// <returns>Cloned layout data.</returns>
        public override ILayout Clone()
        {
            // Deep copy: each CellMap row is copied on its own, so editing the clone's cells never
            // changes this layout. The Id is kept, so clone and original share one identifier.
            return new GridLayout(Id, new Dictionary<string, string>(Names), new List<double>(Rows),new List<double>(Columns), new List<List<int>>(CellMap.Select(x => new List<int>(x))));
        }
    }
}
