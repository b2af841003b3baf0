/*
 * Abstracts getting and setting a mouse position as a System.Drawing Point.
 */
using System.Drawing;

namespace ScreenInStyleCommon.SystemUtils
{
    public interface IMouse
    {
        /// <summary>
        /// Settable, so implementers can move the pointer, not only read it.
        /// </summary>
        Point Position { get; set; }
    }
}
