/*
 * Holds a sequence of rectangles for enumeration and point hit testing, and adds Merge, which
 * collapses any rectangle sequence into its bounding box.
 */
using System.Collections;
using System.Drawing;
using Point = System.Drawing.Point;

namespace ScreenInStyle.Common.Layout
{
    public class Regions : IEnumerable<Rectangle>
    {
        /// <summary>
        /// Stored as given, without copying, so a deferred query is evaluated again on each
        /// enumeration or hit test.
        /// </summary>
        private IEnumerable<Rectangle> regions;
        public int HitTestMargin { get; set; }
        public Regions(IEnumerable<Rectangle> regions)
        {
            this.regions = regions;
        }

        public IEnumerable<Rectangle> HitTest(Point pt)
        {
            if (HitTestMargin == 0) return regions.Where(r => r.Contains(pt));
            // Inflate grows every side by the margin, so a margin of 5 turns (10, 10, 20, 20) into
            // (5, 5, 30, 30); a negative margin shrinks the rectangle instead.
            return regions.Where(r => Rectangle.Inflate(r, HitTestMargin, HitTestMargin).Contains(pt));
        }

        public IEnumerator<Rectangle> GetEnumerator() => regions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => regions.GetEnumerator();
    }

    public static class Extensions
    {
        /// <summary>
        /// 四角領域を１個に統合する
        /// </summary>
        /// <param name="regions"></param>
        /// <returns></returns>
        public static Rectangle Merge(this IEnumerable<Rectangle> regions)
        {
            // The sequence is enumerated once for each Count, Min and Max call. The result spans
            // the smallest X and Y to the largest Right and Bottom.
            if (regions.Count() == 0)
            {
                throw new ArgumentException("Empty collection.", nameof(regions));
            }

            if (regions.Count() == 1)
            {
                return regions.First();
            }

            int x = regions.Min(r => r.X);
            int y = regions.Min(r => r.Y);
            int right = regions.Max(r => r.Right);
            int bottom = regions.Max(r => r.Bottom);
            int width = right - x;
            int height = bottom - y;
            return new Rectangle(x, y, width, height);
        }
    }
}
