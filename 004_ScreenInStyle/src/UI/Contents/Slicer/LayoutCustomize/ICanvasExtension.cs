/*
 * Adds FillRectangle overloads that take a Rect or doubles plus an optional colour. A null colour
 * leaves the canvas's current FillColor in place, so an earlier fill colour carries over.
 */
namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

using Microsoft.Maui.Graphics;

internal static class ICanvasExtension
{
    public static void FillRectangle(this ICanvas canvas, Rect rect, Color? color)
    {
        if (color != null)
        {
            canvas.FillColor = color;
        }
        CanvasExtensions.FillRectangle(canvas, rect);
    }

    public static void FillRectangle(this ICanvas canvas
                    , double x, double y, double w, double h, Color? color = null)
    {
        if (color != null)
        {
            canvas.FillColor = color;
        }
        canvas.FillRectangle((float)x, (float)y, (float)w, (float)h);
    }
}
