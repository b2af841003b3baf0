/*
 * Describes a picture-by-picture layout as freely placed boxes, read from the JSON keys "cells",
 * "boxes" and "boxesEdit". Each box is [left, top, width, height] given as fractions of a root
 * rectangle. convert clamps each box to the unit square and scales it into pixels inside the root
 * region. This is done separately for the display boxes and the edit boxes. JSON output is not
 * supported.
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
    public class CanvasLayout : PbyPPinPLayout
    {
        public override string Type => "canvas";

        [JsonProperty("cells")]
        public readonly List<int> CellMap = new();

        [JsonProperty("boxes")]
        public readonly List<List<double>> BoxMap = new();

        [JsonProperty("boxesEdit")]
        public readonly List<List<double>> BoxEditMap = new();

        public CanvasLayout()
        {
        }

        public CanvasLayout(Dictionary<string, string> name, List<int> cellMap,
            List<List<double>> boxMap, List<List<double>> boxEditMap)
        {
            Names = name;
            CellMap = cellMap;
            BoxMap = boxMap;
            BoxEditMap = boxEditMap;
        }

        public override Regions GetRegions(Rectangle rootRegion)
        {
            return new Regions(BoxMap.Select(box => convert(rootRegion, box)));
        }

        public override Regions GetEditRegions(Rectangle rootRegion)
        {
            return new Regions(BoxEditMap.Select(box => convert(rootRegion, box)));
        }

        /// <summary>
        /// Only the display boxes are tried, on a 100x100 root. An ArgumentOutOfRangeException
        /// during conversion makes the layout invalid; the list indexer throws one for a box with
        /// fewer than four numbers.
        /// </summary>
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

        private Rectangle convert(Rectangle rootRegion, List<double> box)
        {
            double left = Clamp(box[0], 0, 1);
            double top = Clamp(box[1], 0, 1);
            // Right and bottom are clamped after the size is added to the clamped origin, so a box
            // that spills past 1 is cut at the edge. For example, left 0.8 with width 0.5 gives
            // right 1.0 and width 0.2.
            double right = Clamp(left + box[2], 0, 1);
            double bottom = Clamp(top + box[3], 0, 1);
            double width = right - left;
            double height = bottom - top;

            // The casts truncate, and offset and size are truncated separately. On a root 1920
            // wide, left 0.25 and width 0.5 give an x offset of 480 and a width of 960.
            int xOffset = (int)(rootRegion.Width * left);
            int yOffset = (int)(rootRegion.Height * top);
            int regionWidth = (int)(rootRegion.Width * width);
            int regionHeight = (int)(rootRegion.Height * height);

            return new Rectangle(
                rootRegion.X + xOffset,
                rootRegion.Y + yOffset,
                regionWidth,
                regionHeight
            );
        }

        /// <summary>
        /// Returns min when val is below it, max when val is above it, and otherwise val itself.
        /// </summary>
        private T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
