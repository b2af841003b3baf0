/*
 * Edits a screen layout stored as fractional row heights and column widths, plus a cell map in
 * which cells sharing an id form one region. Adding a line splits a row or column at the pointer
 * and gives one side of the region a new id. Removing a line merges the region into its neighbour.
 * Dragging splits at the new position and copies neighbour ids across the band between the old and
 * new line. Each edit mutates the GridLayout's Rows, Columns and CellMap in place, then collapses
 * duplicate rows or columns and renumbers ids to 0..n-1. StartDrag produces the DragInfo that
 * Dragging consumes and returns afresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScreenInStyle.Models.Common
{
    public static class CustomLayoutUtility
    {
        /// <summary>
        /// Pixel margin along each screen side inside which no edge can be edited; it also sets the
        /// two widths below.
        /// </summary>
        static readonly int ViewBorderWidth = 3;         
        /// <summary>
        /// Snap tolerance: a pointer within this many pixels of an existing row or column start
        /// counts as being on that boundary.
        /// </summary>
        static readonly int AdjustEdgeWidth = ViewBorderWidth; 
        /// <summary>
        /// Thickness of the band just inside each region side in which the pointer counts as being
        /// on that edge.
        /// </summary>
        static readonly int RemoveEdgeWidth = ViewBorderWidth;
        /// <summary>
        /// Describes the line being dragged. (r1, c1) and (r2, c2) are the cells on either side of
        /// it: above and below for a horizontal line, left and right for a vertical one. mx and my
        /// hold the pointer position of the last accepted step, and the next step's distance is
        /// measured from them.
        /// </summary>
        public struct DragInfo
        {
            public int r1;
            public int c1;
            public int r2;
            public int c2;
            public bool isHorizontal;
            public int mx;
            public int my;
        }

        /// <summary>
        /// True when the point lies in an edge band of its region and more than ViewBorderWidth
        /// pixels from every screen side.
        /// </summary>
        public static bool isEditablePoint(ref GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            return onEditableEdge(grid_layout, screen_width, screen_height, xpos, ypos);
        }

        /// <summary>
        /// Returns false when no region contains the point, or when the split would fall within a
        /// tenth of the screen height (or width) of the region's own sides.
        /// </summary>
        public static bool AddDivideLine(ref GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos, bool isHorizontal)
        {
            bool res;
            if (isHorizontal)
            {
                res = add_horizontal_line(ref grid_layout, screen_width, screen_height, xpos, ypos);
            }
            else
            {
                res = add_vertical_line(ref grid_layout, screen_width, screen_height, xpos, ypos);
            }
            return res;
        }

        /// <summary>
        /// Merges the region under the pointer into the region across the edge it touches; returns
        /// false when the point is not on an editable edge.
        /// </summary>
        public static bool RemoveDivideLine(ref GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            return removeEdge(grid_layout, screen_width, screen_height, xpos, ypos);
        }


        /// <summary>
        /// Returns null unless the pointer is on an editable edge. The pointer is snapped to the
        /// nearest row (or column) start, and the cell starting there gives r2/c2; r1/c1 is the
        /// cell one row above it or one column to its left.
        /// </summary>
        public static DragInfo? StartDrag(GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            if (!onEditableEdge(grid_layout, screen_width, screen_height, xpos, ypos))
            {
                return null;
            }
            var rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            if (rgn == null)
            {
                return null;
            }
            var (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, xpos, ypos);
            // Top and bottom bands are tested before the side bands, so a point in a region's
            // corner is treated as a horizontal line.
            if (onUpEdge(rgn.Value, xpos, ypos) || onBottomEdge(rgn.Value, xpos, ypos))
            {
                // fetch_horizontal_line throws InvalidOperationException if no row start lies
                // within AdjustEdgeWidth pixels of the pointer.
                var loc = fetch_horizontal_line(grid_layout.Rows, screen_height, xpos, ypos);
                // getCurrentIndex at the snapped point returns the row that starts at the
                // boundary, so rr is the row below the line and rr - 1 the row above it.
                var (rr, cc) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, loc.X, loc.Y);
                return new DragInfo()
                {
                    r1 = rr - 1,
                    c1 = cc,
                    r2 = rr,
                    c2 = cc,
                    isHorizontal = true,
                    mx = xpos,
                    my = ypos
                };
            }
            else if (onLeftEdge(rgn.Value, xpos, ypos) || onRightEdge(rgn.Value, xpos, ypos))
            {
                var loc = fetch_vertical_line(grid_layout.Columns, screen_width, xpos, ypos);
                var (rr, cc) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, loc.X, loc.Y);
                return new DragInfo()
                {
                    r1 = rr,
                    c1 = cc - 1,
                    r2 = rr,
                    c2 = cc,
                    isHorizontal = false,
                    mx = xpos,
                    my = ypos
                };
            }
            return null;
        }

        /// <summary>
        /// Moves the dragged line to the pointer in one step, or returns dragInfo unchanged when
        /// the step is refused. rows and cols are used only to find the pointer's cell (r, c)
        /// before the layout changes; the move itself works on grid_layout.
        /// </summary>
        public static DragInfo Dragging(ref GridLayout grid_layout, List<double> rows, List<double> cols, DragInfo dragInfo, int screen_width, int screen_height, int xpos, int ypos)
        {
            // The pointer must stay inside the band bounded by the far sides of the regions on
            // both sides of the line, across the whole block of linked regions.
            var limit = getMoveLimitClosure(grid_layout.CellMap, grid_layout.Rows, grid_layout.Columns,
                    screen_width, screen_height, dragInfo.r1, dragInfo.c1, dragInfo.r2, dragInfo.c2, dragInfo.isHorizontal
                    );
            if (!limit.Contains(xpos, ypos))
            {
                return dragInfo;
            }

            if (dragInfo.isHorizontal)
            {
                // Steps of less than 10 pixels from the last accepted position are ignored.
                if (Math.Abs(dragInfo.my-ypos) < 10)
                {
                    return dragInfo;
                }
                // Keeps a tenth of the screen as the minimum distance from the band's sides. On a
                // 1080-pixel-high screen, a pointer within 108 pixels of the band's top or bottom
                // is refused.
                int dist_h = screen_height / 10;
                if (Math.Abs(limit.Top - ypos) < dist_h || Math.Abs(limit.Bottom - ypos) < dist_h)
                {
                    return dragInfo;
                }
            }
            else
            {
                if (Math.Abs(dragInfo.mx - xpos) < 10)
                {
                    return dragInfo;
                }
                int dist_v = screen_width / 10;
                if (Math.Abs(limit.Left - xpos) < dist_v || Math.Abs(limit.Right - xpos) < dist_v)
                {
                    return dragInfo;
                }
            }

            // n1 and n2 are the pixel cells directly on either side of the old line, one pair per
            // column (or row) that the linked block spans. They are taken before the split so that
            // their centres can be located again afterwards.
            getMove(grid_layout.CellMap, grid_layout.Rows, grid_layout.Columns,
                screen_width, screen_height,
                dragInfo.r1, dragInfo.c1, dragInfo.r2, dragInfo.c2, dragInfo.isHorizontal,
                out var n1, out var n2
                );

            // The pointer's cell is found before the split. Afterwards row r (or column c) is the
            // part above (left of) the new line, and r + 1 (c + 1) the part below (right of) it.
            var (r, c) = getCurrentIndex(rows, cols, screen_width, screen_height, xpos, ypos);
            var rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            if (dragInfo.isHorizontal)
            {
                // ignore_constraint forces a fresh split at the pointer, even near an existing
                // line or the region's sides. The split renumbers the part of the region above it.
                add_horizontal_line(ref grid_layout, screen_width, screen_height, xpos, ypos, true);
                // Moving up: the band between the new line and the old one joins the region below
                // the old line. Each cell under the old line copies its id upward.
                if (ypos < dragInfo.my)
                {
                    foreach (var rect in n2)
                    {
                        // The centre of each cell captured before the split is mapped to its new
                        // index, which has shifted by the inserted row.
                        var (ax, ay) = ((rect.Left+rect.Right)/2, (rect.Top+rect.Bottom)/2);
                        var (ar, ac) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, ax, ay);

                        var mid = grid_layout.CellMap[ar][ac];

                        // Fills rows ar - 1 up to r + 1 and stops before r, which stays with the
                        // region above the new line.
                        for (int _r = ar-1; r < _r; _r--)
                        {
                            grid_layout.CellMap[_r][ac] = mid;
                        }
                        var gl = grid_layout.CellMap;
                        // chink_ids changes the inner lists that gl shares with CellMap, so the
                        // layout's own map is renumbered.
                        chink_ids(ref gl);
                    }
                }
                else
                {
                    // Moving down: the band between the old line and the new one joins the region
                    // above the old line.
                    foreach (var rect in n1)
                    {
                        var (ax, ay) = ((rect.Left+rect.Right)/2, (rect.Top+rect.Bottom)/2);
                        var (ar, ac) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, ax, ay);

                        var mid = grid_layout.CellMap[ar][ac];

                        // Fills rows ar + 1 down to r, the upper part of the split row; row r + 1,
                        // below the new line, keeps its ids.
                        for (int _r = ar+1; _r < r+1; _r++)
                        {
                            grid_layout.CellMap[_r][ac] = mid;
                        }
                        var gl = grid_layout.CellMap;
                        chink_ids(ref gl);
                    }
                }
            }
            else
            {
                // Same as the horizontal case, but with columns: the pointer's column c is split,
                // and the band between the lines takes the id of the neighbour across the old
                // line.
                add_vertical_line(ref grid_layout, screen_width, screen_height, xpos, ypos, true);
                if (xpos < dragInfo.mx)
                {
                    foreach (var rect in n2)
                    {
                        var (ax, ay) = ( ( rect.Left+rect.Right ) / 2, ( rect.Top+rect.Bottom ) / 2);
                        var (ar, ac) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, ax, ay);

                        var mid = grid_layout.CellMap[ar][ac];

                        // Fills columns ac - 1 down to c + 1; column c stays with the region left
                        // of the new line.
                        for (int _c = ac-1; c < _c; _c--)
                        {
                            grid_layout.CellMap[ar][_c] = mid;
                        }
                        var gl = grid_layout.CellMap;
                        chink_ids(ref gl);
                    }
                }
                else
                {
                    foreach (var rect in n1)
                    {
                        var (ax, ay) = ( ( rect.Left+rect.Right ) / 2, ( rect.Top+rect.Bottom ) / 2);
                        var (ar, ac) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, ax, ay);

                        var mid = grid_layout.CellMap[ar][ac];

                        // Fills columns ac + 1 up to c, the left part of the split column.
                        for (int _c = ac+1; _c < c+1; _c++)
                        {
                            grid_layout.CellMap[ar][_c] = mid;
                        }
                        var gl = grid_layout.CellMap;
                        chink_ids(ref gl);
                    }
                }
            }

            // The old line now separates rows (or columns) whose ids match across the whole grid;
            // they are merged and their fractions summed.
            remove_unnecessary_line(grid_layout.CellMap, grid_layout.Rows, grid_layout.Columns);
            // Rebuilds DragInfo at the pointer, so the new line becomes the dragged one and mx/my
            // move to the pointer. .Value throws InvalidOperationException if the pointer is no
            // longer on an editable edge.
            return StartDrag(grid_layout, screen_width, screen_height, xpos, ypos).Value;
        }

        /// <summary>
        /// Splits the region under the pointer with a horizontal line. When the pointer is within
        /// AdjustEdgeWidth of an existing row start, it instead reuses that boundary and only gives
        /// the region below it a new id.
        /// </summary>
        static bool add_horizontal_line(ref GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos, bool ignore_constraint = false)
        {
            Rectangle? rgn; int r, c;
            rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            if (rgn == null)
            {
                return false;
            }
            if (!ignore_constraint)
            {
                // Region sides closer than a tenth of the screen height refuse the split. On a
                // 1000-pixel screen, a region with Top 200 and Bottom 500 accepts ypos from 300 to
                // 400 only.
                int dist_h = screen_height / 10;
                if (Math.Abs(rgn.Value.Top - ypos) < dist_h || Math.Abs(rgn.Value.Bottom - ypos) < dist_h)
                {
                    return false;
                }
            }

            Point? loc;
            loc = exists_horizontal_line(grid_layout.Rows, screen_height, xpos, ypos);
            if ((loc == null) || ignore_constraint)
            {
                // The pointer as a fraction of the screen, in the same units as Rows.
                double xpos_f = xpos / (double)screen_width;
                double ypos_f = ypos / (double)screen_height;

                (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, xpos, ypos);
                // DistributeF gives each row's fractional start and end. With Rows [0.5, 0.5] and
                // ypos_f 0.3, row 0 spans 0 to 0.5, height0 is 0.3 and height1 is 0.2, so Rows
                // becomes [0.3, 0.2, 0.5].
                var dst = DistributeF(grid_layout.Rows);
                var prevheight = grid_layout.Rows[r];
                var height0 = ypos_f - dst[r].Start;
                var height1 = dst[r].End - ypos_f;
                // Inserting height1 and then height0 at the same index leaves height0 above and
                // height1 below.
                grid_layout.Rows.RemoveAt(r);
                grid_layout.Rows.Insert(r, height1);
                grid_layout.Rows.Insert(r, height0);


                // The duplicate row added next copies existing ids, so reading the largest id
                // before it is safe, and lastid + 1 is an id no cell holds.
                var lastid = grid_layout.CellMap.SelectMany(a => a).Max();
                // The copied row makes both new rows belong to the same regions as the split row
                // did.
                grid_layout.CellMap.Insert(r, new List<int>(grid_layout.CellMap[r]));
                var norder = grid_layout.CellMap[r][c];
                // Walks upward from the upper new row. In each row it renumbers the region's cells
                // while column c still holds the old id, so the part above the line gets the new
                // id and the part below keeps the old one. Other regions in those rows keep their
                // ids.
                while (r >= 0)
                {
                    if (grid_layout.CellMap[r][c] != norder)
                    {
                        break;
                    }
                    for (int c2 = 0; c2 < grid_layout.CellMap[r].Count(); c2++)
                    {
                        if (grid_layout.CellMap[r][c2] == norder)
                        {
                            grid_layout.CellMap[r][c2] = lastid + 1;
                        }
                    }
                    r--;
                }
            }
            else
            {
                (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, loc.Value.X, loc.Value.Y);
                // Existing boundary: loc's row is the row just below the line. Walking down from
                // it, the region's cells get a new id until column c holds another id, which
                // splits the region along that boundary without changing Rows.
                var lastid = grid_layout.CellMap.SelectMany(a => a).Max();
                var norder = grid_layout.CellMap[r][c];
                while (r < grid_layout.CellMap.Count())
                {
                    if (grid_layout.CellMap[r][c] != norder)
                    {
                        break;
                    }
                    for (int c2 = 0; c2 < grid_layout.CellMap[r].Count(); c2++)
                    {
                        if (grid_layout.CellMap[r][c2] == norder)
                        {
                            grid_layout.CellMap[r][c2] = lastid + 1;
                        }
                    }
                    r++;
                }
            }
            return true;
        }

        /// <summary>
        /// Column counterpart of add_horizontal_line: unless ignore_constraint is set, the split
        /// must lie at least a tenth of the screen width from the region's left and right sides.
        /// </summary>
        static bool add_vertical_line(ref GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos, bool ignore_constraint = false)
        {
            Rectangle? rgn; int r, c;
            rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            if (rgn == null)
            {
                return false;
            }
            if (!ignore_constraint)
            {
                int dist_v = screen_width / 10;
                if (Math.Abs(rgn.Value.Left - xpos) < dist_v || Math.Abs(rgn.Value.Right - xpos) < dist_v)
                {
                    return false;
                }
            }
            Point? loc;
            loc = exists_vertical_line(grid_layout.Columns, screen_width, xpos, ypos);

            if ((loc == null) || ignore_constraint)
            {
                double xpos_f = xpos / (double)screen_width;
                double ypos_f = ypos / (double)screen_height;

                (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, xpos, ypos);
                // Same fractional arithmetic as for rows; height0 is the width left of the pointer
                // and height1 the width right of it.
                var dst = DistributeF(grid_layout.Columns);
                var prevheight = grid_layout.Columns[c];
                var height0 = xpos_f - dst[c].Start;
                var height1 = dst[c].End - xpos_f;
                grid_layout.Columns.RemoveAt(c);
                grid_layout.Columns.Insert(c, height1);
                grid_layout.Columns.Insert(c, height0);

                // Duplicates column c in every row, so both new columns inherit the split column's
                // ids.
                foreach (var lst in grid_layout.CellMap)
                {
                    var norder = lst[c];
                    lst.Insert(c, norder);
                }

                // Walks left from the left new column, giving the region's cells in each column
                // the new id; the part right of the line keeps the old id.
                var lastid = grid_layout.CellMap.SelectMany(a => a).Max();
                var norder2 = grid_layout.CellMap[r][c];
                while (c >= 0)
                {
                    if (grid_layout.CellMap[r][c] != norder2)
                    {
                        break;
                    }
                    for (int r2 = 0; r2 < grid_layout.CellMap.Count(); r2++)
                    {
                        if (grid_layout.CellMap[r2][c] == norder2)
                        {
                            grid_layout.CellMap[r2][c] = lastid + 1;
                        }
                    }
                    c--;
                }
            }
            else
            {
                (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, loc.Value.X, loc.Value.Y);
                // Existing boundary: walks right from the column that starts at the boundary and
                // renumbers the region's cells, so the region splits along that column start.
                var lastid = grid_layout.CellMap.SelectMany(a => a).Max();
                var norder = grid_layout.CellMap[r][c];
                while (c < grid_layout.CellMap[r].Count())
                {
                    if (grid_layout.CellMap[r][c] != norder)
                    {
                        break;
                    }
                    for (int r2 = 0; r2 < grid_layout.CellMap.Count(); r2++)
                    {
                        if (grid_layout.CellMap[r2][c] == norder)
                        {
                            grid_layout.CellMap[r2][c] = lastid + 1;
                        }
                    }
                    c++;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the pointer moved onto the nearest row start, in pixels, when that start is
        /// within AdjustEdgeWidth pixels; otherwise null. The first row's start, 0, is one of the
        /// candidates, and on a tie the upper boundary wins.
        /// </summary>
        static Point? exists_horizontal_line(List<double> rows, int screen_height, int xpos, int ypos)
        {
            var lst = Distribute(screen_height, rows).Select(info => info.Start);

            var diff_min = lst.Select(h => Math.Abs(h - ypos)).Min();

            if (diff_min <= AdjustEdgeWidth)
            {
                var first = lst.Where(h => Math.Abs(h - ypos) == diff_min).First();
                var ptx = new Point(xpos, first);
                return ptx;
            }
            return null;
        }

        /// <summary>
        /// Column counterpart: returns the nearest column start paired with ypos, or null.
        /// </summary>
        static Point? exists_vertical_line(List<double> cols, int screen_width, int xpos, int ypos)
        {
            var lst = Distribute(screen_width, cols).Select(info => info.Start);

            var diff_min = lst.Select(v => Math.Abs(v - xpos)).Min();

            if (diff_min <= AdjustEdgeWidth)
            {
                var ptx = new Point(lst.Where(v => Math.Abs(v - xpos) == diff_min).First(), ypos);
                return ptx;
            }
            return null;
        }

        /// <summary>
        /// Unwraps exists_horizontal_line and throws InvalidOperationException when no boundary is
        /// within tolerance, so callers must already know the pointer is on a line.
        /// </summary>
        static Point fetch_horizontal_line(List<double> rows, int screen_height, int xpos, int ypos)
        {
            var ret = exists_horizontal_line(rows, screen_height, xpos, ypos);
            return ret.Value;
        }

        static Point fetch_vertical_line(List<double> cols, int screen_width, int xpos, int ypos)
        {
            var ret = exists_vertical_line(cols, screen_width, xpos, ypos);
            return ret.Value;
        }

        /// <summary>
        /// The point's cell (r, c) sits just inside the touched edge, so its neighbour across that
        /// edge is one step up, down, left or right, and the neighbour's id absorbs the current
        /// cell's id. Up is tested first, so a corner point merges upward.
        /// </summary>
        static bool removeEdge(GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            if (!onEditableEdge(grid_layout, screen_width, screen_height, xpos, ypos))
            {
                return false;
            }

            var rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            if (rgn == null)
            {
                return false;
            }
            var (r, c) = getCurrentIndex(grid_layout.Rows, grid_layout.Columns, screen_width, screen_height, xpos, ypos);

            if (onUpEdge(rgn.Value, xpos, ypos))
            {
                merge_index(grid_layout.CellMap, grid_layout.CellMap[r][c], grid_layout.CellMap[r-1][c]);
            }
            else if (onBottomEdge(rgn.Value, xpos, ypos))
            {
                merge_index(grid_layout.CellMap, grid_layout.CellMap[r][c], grid_layout.CellMap[r+1][c]);
            }
            else if (onLeftEdge(rgn.Value, xpos, ypos))
            {
                merge_index(grid_layout.CellMap, grid_layout.CellMap[r][c], grid_layout.CellMap[r][c-1]);
            }
            else if (onRightEdge(rgn.Value, xpos, ypos))
            {
                merge_index(grid_layout.CellMap, grid_layout.CellMap[r][c], grid_layout.CellMap[r][c+1]);
            }
            // Rows or columns that the merge has made identical are collapsed.
            remove_unnecessary_line(grid_layout.CellMap, grid_layout.Rows, grid_layout.Columns);
            return true;
        }

        /// <summary>
        /// Rejects points within ViewBorderWidth pixels of any screen side, then requires the point
        /// to fall in one of the four edge bands of its region.
        /// </summary>
        static bool onEditableEdge(GridLayout grid_layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            if (xpos <= ViewBorderWidth || screen_width - xpos <= ViewBorderWidth
                    || ypos <= ViewBorderWidth || screen_height - ypos <= ViewBorderWidth)
            {
                return false;
            }

            var rgn = getCurrentRegion(grid_layout, screen_width, screen_height, xpos, ypos);
            return rgn != null &&
                    (onUpEdge(rgn.Value, xpos, ypos) || onBottomEdge(rgn.Value, xpos, ypos)
                    || onLeftEdge(rgn.Value, xpos, ypos) || onRightEdge(rgn.Value, xpos, ypos));
        }

        /// <summary>
        /// Rectangle Right and Bottom are exclusive, so this band covers pixel rows Top through Top
        /// + RemoveEdgeWidth - 1. The other three tests use the same band width on their own side.
        /// </summary>
        static bool onUpEdge(Rectangle region, int xpos, int ypos)
        {
            return region.Left <= xpos && xpos < region.Right && region.Top <= ypos && ypos < region.Top + RemoveEdgeWidth;
        }

        static bool onBottomEdge(Rectangle region, int xpos, int ypos)
        {
            return region.Left <= xpos && xpos < region.Right && region.Bottom - RemoveEdgeWidth <= ypos && ypos < region.Bottom;
        }

        static bool onLeftEdge(Rectangle region, int xpos, int ypos)
        {
            return region.Left <= xpos && xpos < region.Left + RemoveEdgeWidth && region.Top <= ypos && ypos < region.Bottom;
        }

        static bool onRightEdge(Rectangle region, int xpos, int ypos)
        {
            return region.Right - RemoveEdgeWidth <= xpos && xpos < region.Right && region.Top <= ypos && ypos < region.Bottom;
        }

        /// <summary>
        /// Renames before to after, then grows after until it is a rectangle. Any other id inside
        /// after's bounding box of cells is absorbed, repeating until the box holds only after.
        /// Example: [[0,1],[0,2]] merging 1 into 0 gives [[0,0],[0,2]]; 0's box now covers the
        /// whole grid, so 2 becomes 0 too. Ids are then compacted.
        /// </summary>
        static void merge_index(List<List<int>> cellmap, int before, int after)
        {
            replace(ref cellmap, before, after);
            while (true)
            {
                var closure = make_closure(cellmap, new List<int>() { after });
                var indexes = pickup_ids(cellmap, closure);
                indexes.Remove(after);
                if (indexes.Count() == 0)
                {
                    break;
                }
                for (int r = 0; r < cellmap.Count(); r++)
                {
                    for (int c = 0; c < cellmap[r].Count(); c++)
                    {
                        if (indexes.Contains(cellmap[r][c]))
                        {
                            cellmap[r][c] = after;
                        }
                    }
                }
            }
            chink_ids(ref cellmap);
        }

        /// <summary>
        /// Renames every occurrence of before; the reference itself is not reassigned, only the
        /// inner lists change.
        /// </summary>
        static void replace(ref List<List<int>> cellmap, int before, int after)
        {
            for (int r = 0; r < cellmap.Count(); r++)
            {
                for (int c = 0; c < cellmap[r].Count(); c++)
                {
                    if (cellmap[r][c] == before)
                    {
                        cellmap[r][c] = after;
                    }
                }
            }
        }

        /// <summary>
        /// Bounding box in cell coordinates (X is the column, Y the row, and +1 turns the inclusive
        /// end into a size) of every cell whose id is in indexes. Throws when an index exceeds the
        /// largest id in the map.
        /// </summary>
        static Rectangle make_closure(List<List<int>> cellmap, List<int> indexes)
        {
            var c = cellmap.SelectMany(a => a).Max();

            if (indexes.Max() > c)
            {
                throw new Exception();
            }

            var minx = int.MaxValue;
            var maxx = int.MinValue;
            var miny = int.MaxValue;
            var maxy = int.MinValue;
            for (int _r = 0; _r < cellmap.Count(); _r++)
            {
                for (int _c = 0; _c < cellmap[_r].Count(); _c++)
                {
                    if (indexes.Exists(v => v == cellmap[_r][_c]))
                    {
                        minx = Math.Min(_c, minx);
                        maxx = Math.Max(_c, maxx);
                        miny = Math.Min(_r, miny);
                        maxy = Math.Max(_r, maxy);
                    }
                }
            }
            return new Rectangle(minx, miny, maxx - minx + 1, maxy - miny + 1);
        }

        /// <summary>
        /// Distinct ids of the cells inside a cell-coordinate rectangle, whose Right and Bottom are
        /// exclusive.
        /// </summary>
        static List<int> pickup_ids(List<List<int>> cellmap, Rectangle closure)
        {
            List<int> lst = new List<int>();
            for (int r = closure.Top; r < closure.Bottom; r++)
            {
                for (int c = closure.Left; c < closure.Right; c++)
                {
                    lst.Add(cellmap[r][c]);
                }
            }
            return lst.Distinct().ToList();
        }

        /// <summary>
        /// Renumbers ids to 0..n-1 by repeatedly moving the largest id into the lowest gap; cells
        /// that shared an id still share one. Example: for {0, 1, 3, 4}, the gap after 1 makes 4
        /// become 2, giving {0, 1, 2, 3}.
        /// </summary>
        static void chink_ids(ref List<List<int>> cellmap)
        {
            while (true)
            {
                var items = cellmap.SelectMany(a => a).Distinct().OrderBy(a => a).ToList();
                // For distinct, sorted, non-negative ids, a count minus one equal to the last id
                // means there are no gaps.
                if (items.Count() - 1 == items.Last())
                {
                    break;
                }
                // When 0 is missing, the largest id takes 0.
                if (items.First() != 0)
                {
                    var largest = items.Last();
                    for (int r = 0; r < cellmap.Count(); r++)
                    {
                        for (int c = 0; c < cellmap[r].Count(); c++)
                        {
                            if (cellmap[r][c] == largest)
                            {
                                cellmap[r][c] = 0;
                            }
                        }
                    }
                    continue;
                }
                else
                {
                    for (int i = 0; i < items.Count() - 1; i++)
                    {
                        if (items[i] + 1 != items[i + 1])
                        {
                            var largest = items.Last();
                            for (int r = 0; r < cellmap.Count(); r++)
                            {
                                for (int c = 0; c < cellmap[r].Count(); c++)
                                {
                                    if (cellmap[r][c] == largest)
                                    {
                                        cellmap[r][c] = items[i] + 1;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First merges adjacent rows whose ids are equal in every column: one row of ids is
        /// deleted and the two fractions are summed. For example, Rows [0.3, 0.2, 0.5] with rows 0
        /// and 1 equal become [0.5, 0.5]. The scan restarts after each merge. Columns are then
        /// merged the same way, comparing ids down every row.
        /// </summary>
        static void remove_unnecessary_line(List<List<int>> ids, List<double> rows, List<double> cols)
        {
            var hloop = true;
            while (hloop)
            {
                hloop = false;
                for (int r = 0; r < rows.Count() - 1; r++)
                {
                    var toprowidx = ids[r];
                    var bottomrowidx = ids[r + 1];
                    if (toprowidx.Zip(bottomrowidx, (a, b) => a == b).All(x => x))
                    {
                        hloop = true;
                        ids.RemoveAt(r);
                        var prerows = rows[r];
                        rows.RemoveAt(r);
                        var afterrows = rows[r];
                        rows.RemoveAt(r);
                        rows.Insert(r, prerows + afterrows);
                        break;
                    }
                }
            }
            var vloop = true;
            while (vloop)
            {
                vloop = false;
                for (int c = 0; c < cols.Count() - 1; c++)
                {
                    var leftcolidx = new List<int>();
                    var rightcolidx = new List<int>();
                    for (int r = 0; r < rows.Count(); r++)
                    {
                        leftcolidx.Add(ids[r][c]);
                        rightcolidx.Add(ids[r][c + 1]);
                    }
                    if (leftcolidx.Zip(rightcolidx, (a, b) => a == b).All(x => x))
                    {
                        vloop = true;
                        for (int r = 0; r < rows.Count(); r++)
                        {
                            ids[r].RemoveAt(c);
                        }
                        var precols = cols[c];
                        cols.RemoveAt(c);
                        var aftercols = cols[c];
                        cols.RemoveAt(c);
                        cols.Insert(c, precols + aftercols);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pixel band in which the dragged line may move. The two ids beside the line
        /// grow into the smallest cell block holding only whole regions: each id found inside the
        /// current bounding box is added, until no new id appears.
        /// </summary>
        static Rectangle getMoveLimitClosure(List<List<int>> cellmap, List<double> rows, List<double> cols, int screen_width, int screen_height, int r1, int c1, int r2, int c2, bool isHorizontal)
        {
            List<int> target = new List<int>() { cellmap[r1][c1], cellmap[r2][c2] };
            Rectangle closure;
            while (true)
            {
                var clos = make_closure(cellmap, target);
                var next = pickup_ids(cellmap, clos).Where(v => !target.Contains(v));
                if (next.Count() == 0)
                {
                    break;
                }
                target.AddRange(next);
            }

            closure = make_closure(cellmap, target);

            var rgn = make_pixel_closure(closure, rows, cols, screen_width, screen_height);
            // For a horizontal line, each column of the block contributes the top of the region
            // above the line and the bottom of the region below it. The band runs from the largest
            // such top to the smallest such bottom, so the line cannot cross any of those regions'
            // far sides.
            if (isHorizontal)
            {
                var limitTop = int.MinValue;
                var limitBottom = int.MaxValue;
                for (int c = closure.X; c < closure.Right; c++)
                {
                    var top = make_pixel_closure(make_closure(cellmap, new List<int>() { cellmap[r1][c] }), rows, cols, screen_width, screen_height);
                    limitTop = Math.Max(top.Top, limitTop);

                    var wk = make_pixel_closure(make_closure(cellmap, new List<int>() { cellmap[r2][c] }), rows, cols, screen_width, screen_height);
                    limitBottom = Math.Min(wk.Bottom, limitBottom);
                }
                // Only the vertical extent is narrowed; the horizontal extent stays that of the
                // whole block.
                rgn.Y = limitTop;
                rgn.Height = limitBottom - limitTop;
            }
            else
            {
                var limitLeft = int.MinValue;
                var limitRight = int.MaxValue;
                for (int r = closure.Y; r < closure.Bottom; r++)
                {
                    var left = make_pixel_closure(make_closure(cellmap, new List<int>() { cellmap[r][c1] }), rows, cols, screen_width, screen_height);
                    limitLeft = Math.Max(left.Left, limitLeft);

                    var right = make_pixel_closure(make_closure(cellmap, new List<int>() { cellmap[r][c2] }), rows, cols, screen_width, screen_height);
                    limitRight = Math.Min(right.Right, limitRight);
                }
                rgn.X = limitLeft;
                rgn.Width = limitRight - limitLeft;
            }
            return rgn;
        }

        /// <summary>
        /// Builds the same block as getMoveLimitClosure, then lists the pixel cells in rows r1 and
        /// r2 (or columns c1 and c2) for every column (or row) the block spans.
        /// </summary>
        static void getMove(List<List<int>> cellmap, List<double> rows, List<double> cols, int screen_width, int screen_height, int r1, int c1, int r2, int c2, bool isHorizontal, out List<Rectangle> neighbor1, out List<Rectangle> neighbor2)
        {
            List<int> target = new List<int>() { cellmap[r1][c1], cellmap[r2][c2] };
            Rectangle closure;
            while (true)
            {
                var clos = make_closure(cellmap, target);
                var next = pickup_ids(cellmap, clos).Where(v => !target.Contains(v));
                if (next.Count() == 0)
                {
                    break;
                }
                target.AddRange(next);
            }

            closure = make_closure(cellmap, target);

            neighbor1 = new List<Rectangle>();
            neighbor2 = new List<Rectangle>();

            if (isHorizontal)
            {
                for (int c = closure.X; c < closure.Right; c++)
                {
                    var top = make_pixel_cell(r1, c, rows, cols, screen_width, screen_height);
                    var wk = make_pixel_cell(r2, c, rows, cols, screen_width, screen_height);
                    neighbor1.Add(top);
                    neighbor2.Add(wk);
                }
            }
            else
            {
                for (int r = closure.Y; r < closure.Bottom; r++)
                {
                    var left = make_pixel_cell(r, c1, rows, cols, screen_width, screen_height);
                    var right = make_pixel_cell(r, c2, rows, cols, screen_width, screen_height);
                    neighbor1.Add(left);
                    neighbor2.Add(right);
                }
            }
        }

        /// <summary>
        /// Converts a cell-coordinate rectangle to pixels; Distribute ends are inclusive, so the
        /// width is right - left + 1.
        /// </summary>
        static Rectangle make_pixel_closure(Rectangle closure, List<double> rows, List<double> cols, int screen_width, int screen_height)
        {
            var rs = Distribute(screen_height, rows);
            var cs = Distribute(screen_width, cols);

            var left = cs[closure.X].Start;
            var top = rs[closure.Y].Start;
            var right = cs[closure.X + closure.Width - 1].End;
            var bottom = rs[closure.Y + closure.Height - 1].End;

            var width = right - left + 1;
            var height = bottom - top + 1;
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// Pixel rectangle of one cell. Width and height are End minus Start, one less than the
        /// cell's pixel length; Dragging uses only these rectangles' centres.
        /// </summary>
        static Rectangle make_pixel_cell(int r, int c, List<double> rows, List<double> cols, int screen_width, int screen_height)
        {
            var rs = Distribute(screen_height, rows);
            var cs = Distribute(screen_width, cols);

            var left = cs[c].Start;
            var top = rs[r].Start;
            var right = cs[c].End;
            var bottom = rs[r].End;

            var width = right - left;
            var height = bottom - top;
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// First region from GetRegions, laid over the full screen, that contains the point; null
        /// when none does.
        /// </summary>
        static Rectangle? getCurrentRegion(GridLayout layout, int screen_width, int screen_height, int xpos, int ypos)
        {
            foreach (var info2 in layout.GetRegions(new Rectangle(0,0,screen_width,screen_height)))
            {
                if (info2.Contains(xpos, ypos))
                {
                    return info2;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans cells in row-major order using inclusive pixel ranges and returns the first cell
        /// containing the point; throws when the point lies beyond every cell.
        /// </summary>
        static Tuple<int, int> getCurrentIndex(List<double> rows, List<double> cols, int screen_width, int screen_height, int xpos, int ypos)
        {
            var rs = Distribute(screen_height, rows);
            var cs = Distribute(screen_width, cols);

            for (int r = 0; r < rs.Count(); r++)
            {
                for (int c = 0; c < cs.Count(); c++)
                {
                    if (cs[c].Start <= xpos && xpos <= cs[c].End
                        && rs[r].Start <= ypos && ypos <= rs[r].End)
                    {
                        return Tuple.Create(r, c);
                    }
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Cumulative fractional spans: [0.3, 0.2, 0.5] gives 0 to 0.3, 0.3 to 0.5 and 0.5 to 1.0.
        /// </summary>
        static List<InfoF> DistributeF(IEnumerable<double> lengths)
        {
            var p = 0.0;
            var res = new List<InfoF>();
            foreach (var len in lengths)
            {
                var p2 = p + len;
                res.Add(new InfoF() { Start = p, End = p2, Length = len });
                p = p2;
            }
            return res;
        }

        /// <summary>
        /// Converts fractions to whole pixels. Each is truncated, and the lost pixels are handed
        /// out one apiece to the first entries. For 100 pixels and three thirds, 33 + 33 + 33 = 99
        /// leaves 1, so the sizes are 34, 33, 33.
        /// </summary>
        static List<Info> Distribute(int length, List<double> percentages)
        {
            var cnt = percentages.Count();
            var pixels = percentages.Select(p => (int)(p * length));
            var remainder = length - pixels.Sum();

            return DistributeIn(pixels.Select((v, i) => v + (i < remainder ? 1 : 0)));
        }

        /// <summary>
        /// Lays sizes end to end with inclusive ends: 34, 33, 33 give 0 to 33, 34 to 66 and 67 to
        /// 99.
        /// </summary>
        static List<Info> DistributeIn(IEnumerable<int> lengths)
        {
            var p = 0;
            var res = new List<Info>();
            foreach (var len in lengths)
            {
                var p2 = p + len - 1;
                res.Add(new Info() { Start = p, End = p2, Length = len});
                p = p2 + 1;
            }
            return res;
        }

        /// <summary>
        /// Pixel span whose End is inclusive, so Length equals End - Start + 1.
        /// </summary>
        struct Info
        {
            public int Start, End, Length;
        }

        /// <summary>
        /// Fractional span whose End equals the next span's Start.
        /// </summary>
        struct InfoF
        {
            public double Start, End, Length;
        }


    }
}
