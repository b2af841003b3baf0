/*
 * Extension methods on Direction that give the reverse direction and tell whether a direction is
 * horizontal or vertical. None is its own opposite and counts as neither axis.
 */
using System;

namespace ScreenInStyle.Models.MousePointerUtility
{
    static class DirectionExtension
    {
        public static Direction Opposite(this Direction direction)
        {
            switch (direction)
            {
                case Direction.None:
                    return Direction.None;
                case Direction.Left:
                    return Direction.Right;
                case Direction.Right:
                    return Direction.Left;
                case Direction.Up:
                    return Direction.Down;
                case Direction.Down:
                    return Direction.Up;
                default:
                    // Any value outside the five named members ends up here and throws
                    // ArgumentException. An example is an integer cast to Direction.
                    throw new ArgumentException(nameof(direction));
            }
        }

        /// <summary>
        /// True only for Left and Right, so None gives false here and in IsVertical.
        /// </summary>
        public static bool IsHorizontal(this Direction direction)
        {
            return (direction == Direction.Left || direction == Direction.Right);
        }

        public static bool IsVertical(this Direction direction)
        {
            return (direction == Direction.Up || direction == Direction.Down);
        }
    }
}
