/*
 * Detects a mouse shake from successive pointer positions and tells a locator window whether to
 * show its marker. Each Trigger call takes the vector from the previous position and records a
 * reversal when it points against the previous vector. Only reversals from the last 0.6 seconds
 * are kept, and four or more of them count as a shake. A jump longer than 500 units resets the
 * stored direction instead of being counted.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Views.MousePointerUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Point = System.Drawing.Point;

namespace ScreenInStyle.Models.MousePointerUtility
{
    class LocationIndicator
    {
        private class Constants
        {
            public const double ShakeThresholdSeconds = 0.6;
            public const int ShakeThreasholdCount = 4;
            public const double MarkerHideDelayMSec = 1000;
            /// <summary>
            /// A new reversal is recorded only if it is farther than this from the last recorded
            /// one. This stops jitter around a single spot from counting as a shake.
            /// </summary>
            public const double IgnoreSmallReversingThreshold = 200;
            public const double IgnoreHugeMovementThreshold = 500;
        }

        public LocationIndicator(IMousePointer mousePointer)
        {
            this.mousePointer = mousePointer;
            // The window receives the marker hide delay in milliseconds.
            this.locatorWindow = new MPULocatorWindow(Constants.MarkerHideDelayMSec);
        }

        private readonly IMousePointer mousePointer;
        private MPULocatorWindow locatorWindow = null;

        private Point latestPosition;
        private Vector latestVector;
        private readonly object lockObject = new object();

        /// <summary>
        /// Holds the time and position of each counted reversal, oldest first, so expired entries
        /// are pruned from the front.
        /// </summary>
        private readonly LinkedList<Tuple<DateTime, Point>> reversedTimings = new();

        public void Trigger(Point currentPosition)
        {
            DateTime currentTime = DateTime.Now;

            var currentVector = new Vector(currentPosition.X - latestPosition.X, currentPosition.Y - latestPosition.Y);
            // latestPosition starts at (0,0), so on the first call any point farther than 500 from
            // the origin is discarded by this check.
            if (currentVector.Length > Constants.IgnoreHugeMovementThreshold)
            {
                // Clearing the vector makes the next dot product zero, so the movement right after
                // a jump can never count as a reversal.
                latestVector = default;
                latestPosition = currentPosition;
                return;
            }

            while (reversedTimings.Count > 0 &&
                currentTime - reversedTimings.First.Value.Item1 > TimeSpan.FromSeconds(Constants.ShakeThresholdSeconds))
            {
                reversedTimings.RemoveFirst();
            }

            // Vector.Multiply of two vectors is their dot product. A negative value means the
            // moves differ by more than 90 degrees: (10,0) after (-8,1) gives -80.
            if (Vector.Multiply(currentVector, latestVector) < 0)
            {
                if (reversedTimings.Count == 0 ||
                    MathEx.Distance(reversedTimings.Last.Value.Item2, currentPosition) > Constants.IgnoreSmallReversingThreshold)
                {
                    reversedTimings.AddLast(Tuple.Create(currentTime, currentPosition));
                }
            }

            // detected is recomputed on every call, so the window is told false again once old
            // reversals expire.
            bool detected = (reversedTimings.Count >= Constants.ShakeThreasholdCount);

            latestVector = currentVector;
            latestPosition = currentPosition;

            // The window gets mousePointer.Position rather than the currentPosition argument.
            locatorWindow.UpdateCursorState(mousePointer.Position, detected);
        }
    }
}
