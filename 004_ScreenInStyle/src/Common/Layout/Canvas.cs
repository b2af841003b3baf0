/*
 * Turns layout descriptions into pixel rectangles inside a root rectangle and wraps them in
 * Regions. Canvas places each box from fractional left, top, width and height. Grid splits the
 * root into rows and columns by fractions and gives the pixels lost to truncation out one at a
 * time. It then joins all cells that share an ID into one rectangle per ID. Both classes offset
 * their results by the root's X and Y.
 */
using System.Drawing;
using static System.Math;

namespace ScreenInStyle.Common.Layout
{
    public class Canvas
    {
        /// <summary>
        /// Gives one rectangle per box, in box_map order; the Select is deferred, so the boxes are
        /// converted again each time the result is enumerated.
        /// </summary>
        public static Regions GetRegions(Rectangle root_region, List<List<double>> box_map)
        {
            return new Regions(box_map.Select(box => Convert(root_region, box)));
        }

        /// <summary>
        /// box holds fractions [left, top, width, height], and each edge is clamped to 0..1 so the
        /// result stays inside the root. Example: root (10, 20, 200, 100) with box [0.5, 0.25,
        /// 0.75, 0.5] has right 1.25, clamped to 1.0, so x 100, y 25, w 100, h 50, returned as
        /// (110, 45, 100, 50).
        /// </summary>
        private static Rectangle Convert(Rectangle rootRegion, List<double> box)
        {
            var left = Clamp(box[0], 0.0, 1.0);
            var top = Clamp(box[1], 0.0, 1.0);
            var right = Clamp(left + box[2], 0.0, 1.0);
            var bottom = Clamp(top + box[3], 0.0, 1.0);
            var width = right - left;
            var height = bottom - top;

            int x = (int)(rootRegion.Width * left);
            int y = (int)(rootRegion.Height * top);
            int w = (int)(rootRegion.Width * width);
            int h = (int)(rootRegion.Height * height);

            return new Rectangle(rootRegion.X + x, rootRegion.Y + y, w, h);
        }

        private static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }

    // CSS Grid Layout Module
    // https://w3c.github.io/csswg-drafts/css-grid/
    public class Grid
    {
        /// <summary>
        /// グリッドに従って対象領域を求める
        /// </summary>
        /// <param name="root_region">全体のサイズ</param>
        /// <param name="rows">行のサイズ[%]</param>
        /// <param name="columns">列のサイズ[%]</param>
        /// <param name="cell_map">対象がとして扱われるセルのID</param>
        /// <returns>指定された対象領域</returns>
        public static Regions GetRegions(Rectangle root_region, List<double> rows, List<double> columns, List<List<int>> cell_map)
        {
            var rowInfo = Distribute(root_region.Height, rows);
            var colInfo = Distribute(root_region.Width, columns);
            var tag_start = new Dictionary<int, Tuple<int, int>>();
            var tag_end = new Dictionary<int, Tuple<int, int>>();

            // cell_map is indexed [row][column] and needs at least as many rows and columns as the
            // lists. The scan runs row by row, so in a rectangular block of one ID the first cell
            // met is its top-left corner and the last cell that moves the end is its bottom-right
            // corner.
            for (int r = 0; r < rowInfo.Count(); ++r)
            {
                for (int c = 0; c < colInfo.Count(); ++c)
                {
                    int tag = cell_map[r][c];
                    if (!tag_start.ContainsKey(tag))
                    {
                        tag_start[tag] = new(r, c);
                        tag_end[tag] = tag_start[tag];
                    }

                    if (r > tag_end[tag].Item1 || c > tag_end[tag].Item2)
                    {
                        tag_end[tag] = new Tuple<int, int>(r, c);
                    }
                }
            }

            var tag_regions = new List<Rectangle>();
            // IDs are read back as keys 0 through count-1, so cell IDs must form a contiguous
            // range starting at 0; rectangles come out in ID order.
            for (int i = 0; i < tag_start.Count(); ++i)
            {
                // cell座標とセルID
                var sc = rowInfo[tag_start[i].Item1];
                var sr = colInfo[tag_start[i].Item2];
                var ec = rowInfo[tag_end[i].Item1];
                var er = colInfo[tag_end[i].Item2];

                int x = sr.Start;
                int y = sc.Start;
                // End is inclusive, hence the +1: columns 0..3 and 4..6 give a width of 6 - 0 + 1
                // = 7.
                int width = er.End - x + 1;
                int height = ec.End - y + 1;

                tag_regions.Add(new Rectangle(root_region.X + x, root_region.Y + y, width, height));
            }
            return new Regions(tag_regions);
        }

        private struct Info
        {
            public int Start;
            public int End;
            public int Length;
        };

        /// <summary>
        /// Each fraction is multiplied by the length and truncated, and the lost pixels go one each
        /// to the first slots. Example: length 10 with [0.33, 0.33, 0.34] gives 3, 3, 3, remainder
        /// 1, so the lengths are 4, 3, 3.
        /// </summary>
        private static List<Info> Distribute(int length, IEnumerable<double> percentages)
        {
            var lengths = percentages.Select(p => (int)(p * length));
            var remainder = length - lengths.Sum();
            return DistributeIn(lengths.Select((v, i) =>
            {
                var adj = i < remainder ? 1 : 0;
                return v + adj;
            }));
        }

        // 横又は縦領域(座標)を法律に従って分散する
        private static List<Info> DistributeIn(IEnumerable<int> lengths)
        {
            // Lays the lengths end to end from 0 with an inclusive End, so 4, 3, 3 become 0..3,
            // 4..6, 7..9.
            var list = new List<Info>();
            int s = 0;
            foreach (var l in lengths)
            {
                var e = s + l - 1;
                list.Add(new Info { Start = s, End = e, Length = l });
                s = e + 1;
            }
            return list;
        }
    }
}
