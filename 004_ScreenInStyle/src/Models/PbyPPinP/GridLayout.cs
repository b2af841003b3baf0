/*
 * Describes a picture-by-picture layout as row sizes, column sizes and a cell map, read from the
 * JSON keys "rows", "columns" and "cells". The region math is handed to the shared Grid helper,
 * and the edit regions are the same as the display regions. IsValid runs that math on a 100x100
 * rectangle and treats ArgumentOutOfRangeException as invalid. JSON output is not supported.
 */
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using ScreenInStyle.Models.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScreenInStyle.Models.PbyPPinP
{
    public class GridLayout : PbyPPinPLayout
    {
        public override string Type => "grid";

        /// <summary>
        /// The counts come from the list lengths and are marked JsonIgnore, so they are neither
        /// read nor written.
        /// </summary>
        [JsonIgnore]
        public int NumRows => Rows.Count();

        [JsonIgnore]
        public int NumColumns => Columns.Count();

        [JsonProperty("rows")]
        public readonly List<double> Rows = new();

        [JsonProperty("columns")]
        public readonly List<double> Columns = new();

        [JsonProperty("cells")]
        public readonly List<List<int>> CellMap = new();

        public GridLayout()
        {
        }

        public GridLayout(Dictionary<string, string> name, List<double> rows, List<double> cols,
            List<List<int>> cellMap)
        {
            Names = name;
            Rows = rows;
            Columns = cols;
            CellMap = cellMap;
        }

        public override Regions GetRegions(Rectangle rootRegion)
        {
            return ScreenInStyle.Common.Layout.Grid.GetRegions(rootRegion, Rows, Columns, CellMap);
        }

        public override Regions GetEditRegions(Rectangle rootRegion)
        {
            return GetRegions(rootRegion);
        }

        public override bool IsValid()
        {
            try
            {
                GetRegions(new Rectangle(0, 0, 100, 100));
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public override string GenerateJson() => throw new NotSupportedException();
    }
}
