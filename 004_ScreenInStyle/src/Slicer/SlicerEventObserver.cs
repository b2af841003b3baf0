/*
 * Payloads for the drag-start, move and drag-end events; the move event also carries the window's
 * position.
 */
using System.Drawing;
using Point = System.Drawing.Point;

namespace ScreenInStyle.Slicer;

internal record WindowDragStartedEventArgs(IWindow Window);
internal record WindowMovedEventArgs(IWindow Window, Point Position);
internal record WindowDragEndedEventArgs(IWindow Window);
