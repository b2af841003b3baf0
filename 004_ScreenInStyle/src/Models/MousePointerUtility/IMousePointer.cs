using System;
using System.Drawing;

namespace ScreenInStyle.Models.MousePointerUtility
{
    public interface IMousePointer
    {
        /// <summary>
        /// Raised with the pointer position for every mouse movement.
        /// </summary>
        event EventHandler<Point> MouseMove;

        /// <summary>
        /// The latest pointer position in screen coordinates.
        /// </summary>
        Point Position { get; }
    }
}
