/*
 * Describes a grid layout as lists of row and column sizes plus a cell map, serialized to JSON
 * under "rows", "columns" and "cells". Region computation is handed to Grid.GetRegions, and
 * IsValid tests a layout by running that computation on a 100 by 100 rectangle. changeIdentifier
 * writes the "ja" and "en" keys into Names, so Names must be non-null first.
 */
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;
using System.Linq;
using System;

namespace ScreenInStyle.Models.Common
{
    public class GridLayout : GeneralLayout
    {
        public override string Type => "grid";

        [JsonProperty("rows")]
        public readonly List<double> Rows = new List<double>();

        [JsonProperty("columns")]
        public readonly List<double> Columns = new List<double>();

        [JsonProperty("cells")]
        public readonly List<List<int>> CellMap = new List<List<int>>();

        [JsonIgnore]
        public int NumRows => Rows.Count();

        [JsonIgnore]
        public int NumColumns => Columns.Count();

        public GridLayout()
        {
        }

        public GridLayout(Dictionary<string, string> name, List<double> rows, List<double> cols, List<List<int>> cellMap)
        {
            Names = name;
            // The readonly fields are set here to the caller's list objects, so later changes to
            // those lists show up in this layout.
            Rows = rows;
            Columns = cols;
            CellMap = cellMap;
        }

        public override Regions GetRegions(Rectangle rootRegion) => ScreenInStyle.Common.Layout.Grid.GetRegions(
            rootRegion, Rows, Columns, CellMap
        );

        public override bool IsValid()
        {
            try
            {
                // Only ArgumentOutOfRangeException marks the layout invalid; any other exception
                // passes to the caller.
                GetRegions(new Rectangle(0, 0, 100, 100));
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public override string GenerateJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void changeIdentifier(string id, string ja, string en)
        {
            Id = id;
            Names["ja"] = ja;
            Names["en"] = en;
        }
    }
}
