using System;
using System.Drawing;

namespace ScreenInStyle.Common
{
    public static class MathEx
    {
        /// <summary>
        /// Euclidean distance between two points in pixels, e.g. (0, 0) and (3, 4) are 5 apart.
        /// </summary>
        public static double Distance(Point a, Point b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
