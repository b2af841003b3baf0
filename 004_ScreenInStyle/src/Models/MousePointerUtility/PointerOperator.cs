using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Models.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScreenInStyle.Models.MousePointerUtility
{
    /// <summary>
    /// Moves the pointer between monitors. Warp: a pointer pushed against a desktop edge where no
    /// monitor continues is moved onto the nearest monitor beyond that edge. Smooth: a pointer
    /// that crosses onto a monitor of another height (or width) keeps its relative place along
    /// the crossed edge, so the whole edge of one monitor leads onto the whole edge of the other.
    /// </summary>
    class PointerOperator
    {
        private readonly IMousePointer mousePointer;
        private readonly IScreenInformation screenInformation;
        private readonly MPUConfig mpuConfig;

        // Bounds of the screen the pointer was last seen on.
        private Rectangle? latestBounds;

        public PointerOperator(IMousePointer mousePointer, IScreenInformation screenInformation, MonitorController monitorController, MPUConfig mpuConfig)
        {
            this.mousePointer = mousePointer;
            this.screenInformation = screenInformation;
            this.mpuConfig = mpuConfig;

            // After a display change the remembered bounds may be stale, so no crossing is
            // measured against them.
            monitorController.MonitorChanged += (sender, e) => { latestBounds = null; };
        }

        public void Trigger()
        {
            if (!mpuConfig.WarpEnabled && !mpuConfig.SmoothEnabled)
            {
                latestBounds = null;
                return;
            }

            Point position = mousePointer.Position;
            List<Rectangle> screens = screenInformation.AllScreens().Select(s => s.Bounds).ToList();
            Rectangle? previous = latestBounds;

            int index = screens.FindIndex(b => b.Contains(position));
            if (index < 0)
            {
                // Outside every screen: the pointer is pushed against an outer desktop edge.
                if (mpuConfig.WarpEnabled && previous.HasValue)
                {
                    Direction direction = DirectionFrom(previous.Value, position);
                    var targets = screens.Where(b => IsBeyond(previous.Value, b, direction)).ToList();
                    if (targets.Count > 0)
                    {
                        Rectangle target = targets.OrderBy(b => MathEx.Distance(position, Clamp(position, b))).First();
                        System.Windows.Forms.Cursor.Position = Clamp(position, target);
                        latestBounds = target;
                    }
                }
                return;
            }

            Rectangle current = screens[index];
            if (mpuConfig.SmoothEnabled && previous.HasValue && previous.Value != current)
            {
                Direction direction = DirectionFrom(previous.Value, position);
                Point moved = position;
                if (direction.IsHorizontal() && previous.Value.Height != current.Height)
                {
                    moved.Y = Scale(position.Y, previous.Value.Top, previous.Value.Height, current.Top, current.Height);
                }
                else if (direction.IsVertical() && previous.Value.Width != current.Width)
                {
                    moved.X = Scale(position.X, previous.Value.Left, previous.Value.Width, current.Left, current.Width);
                }

                if (moved != position)
                {
                    System.Windows.Forms.Cursor.Position = moved;
                }
            }

            latestBounds = current;
        }

        /// <summary>
        /// The side of from that the point lies beyond; None while the point is inside.
        /// </summary>
        private static Direction DirectionFrom(Rectangle from, Point point)
        {
            if (point.X >= from.Right) return Direction.Right;
            if (point.X < from.Left) return Direction.Left;
            if (point.Y >= from.Bottom) return Direction.Down;
            if (point.Y < from.Top) return Direction.Up;
            return Direction.None;
        }

        private static bool IsBeyond(Rectangle from, Rectangle screen, Direction direction)
        {
            switch (direction)
            {
                case Direction.Right: return screen.Left >= from.Right;
                case Direction.Left: return screen.Right <= from.Left;
                case Direction.Down: return screen.Top >= from.Bottom;
                case Direction.Up: return screen.Bottom <= from.Top;
                default: return false;
            }
        }

        private static Point Clamp(Point point, Rectangle bounds)
        {
            return new Point(
                Math.Min(Math.Max(point.X, bounds.Left), bounds.Right - 1),
                Math.Min(Math.Max(point.Y, bounds.Top), bounds.Bottom - 1));
        }

        /// <summary>
        /// Maps a coordinate on one edge onto the other by its relative place, e.g. 540 on an edge
        /// from 0 of length 1080 becomes 720 on an edge from 0 of length 1440.
        /// </summary>
        private static int Scale(int value, int fromStart, int fromLength, int toStart, int toLength)
        {
            double ratio = Math.Min(Math.Max((double)(value - fromStart) / fromLength, 0.0), 1.0);
            return Math.Min(toStart + (int)(ratio * toLength), toStart + toLength - 1);
        }
    }
}
