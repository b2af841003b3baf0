/*
 * Paints the grid layout editor from a shared GridCustomizeState: one filled rectangle per area,
 * inset from its edges, plus either a highlighted existing separator or a preview of a new one.
 * Draw asks the state for the highlight first. The area fill is clipped around a highlighted
 * separator rect, and the separator is drawn after the clip is restored. Insets come from
 * CalcMargin, so neighbouring areas leave a gap where separators sit.
 */
using Microsoft.Maui.Graphics;

namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

internal class GridEditorDrawer : IDrawable
{
    private GridCustomizeState state_;

    public GridEditorDrawer(GridCustomizeState data)
    {
        this.state_ = data;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var (is_highlight, highlighted_rect) = state_.GetHighlightState();

        // SaveState and RestoreState bound the clip, so only the area fill skips the highlighted
        // rect and the separator drawn below is not clipped away.
        canvas.SaveState();
        if (is_highlight && highlighted_rect != null)
        {
            canvas.SubtractFromClip(highlighted_rect.Value);
        }
        DrawGrid(canvas);
        canvas.RestoreState();
        if (is_highlight)
        {
            // A highlight with no rect draws the new-separator preview; with a rect, that rect
            // itself is filled.
            if (highlighted_rect == null)
            {
                DrawNewSeparatorLine(canvas);
            }
            else
            {
                DrawHighlightedSeparatorLine(canvas, highlighted_rect.Value);
            }
        }
    }

    private void DrawGrid(ICanvas canvas)
    {
        foreach (var area in state_.Areas)
        {
            var bounds = area.Bounds;
            var margin = CalcMargin(bounds);
            var draw_x = bounds.Left + margin.Left;
            var draw_y = bounds.Top + margin.Top;
            var draw_width = bounds.Width - (margin.Left + margin.Right);
            var draw_height = bounds.Height - (margin.Top + margin.Bottom);

            if (draw_width < 0)
            {
                break;
            }
            if (draw_height < 0)
            {
                break;
            }

            var color = area == state_.SeparatorTargetArea
                    ? Constants.FocusedAreaColor
                    : Constants.AreaColor;
            canvas.FillRectangle(draw_x, draw_y, draw_width, draw_height, color);
        }
    }

    private void DrawNewSeparatorLine(ICanvas canvas)
    {
        if (state_.SeparatorTargetArea == null) return;

        // The preview switches to the invalid colour when the state reports that the target area
        // can't be split.
        var color = state_.CanSeparateCurrentArea()
                    ? Constants.NewSeparatorColor
                    : Constants.NewSeparatorInvalidColor;
        var linewidth = GridCustomizeState.Constants.SeparatorLineWidth;
        var margin = CalcMargin(state_.SeparatorTargetArea.Bounds);

        if (state_.NewSeparatorOrientation == SeparatorOrientation.Vertical)
        {
            // SeparatorLocation is relative to the target area, so it is offset by the area
            // origin. The bar is centred on it, reaching linewidth to each side, and runs the
            // area's height minus the top and bottom insets.
            var x = state_.SeparatorTargetArea.Bounds.X + state_.SeparatorLocation.X - linewidth;
            var y = state_.SeparatorTargetArea.Bounds.Y + margin.Top;
            var w = linewidth * 2;
            var h = state_.SeparatorTargetArea.Bounds.Height - (margin.Top + margin.Bottom);
            canvas.FillRectangle(x, y, w, h, color);
        }
        else if (state_.NewSeparatorOrientation == SeparatorOrientation.Horizontal)
        {
            var x = state_.SeparatorTargetArea.Bounds.X + margin.Left;
            var y = state_.SeparatorTargetArea.Bounds.Y + state_.SeparatorLocation.Y - linewidth;
            var w = state_.SeparatorTargetArea.Bounds.Width - (margin.Left + margin.Right);
            var h = linewidth * 2;
            canvas.FillRectangle(x, y, w, h, color);
        }
    }

    private void DrawHighlightedSeparatorLine(ICanvas canvas, Rect highlighted_rect)
    {
        canvas.FillRectangle(highlighted_rect, Constants.FocusedSeparatorColor);
    }

    /// <summary>
    /// Each side is inset by one separator width, doubled on sides that touch the edit area's edge,
    /// so a shared edge gets a gap of two widths in total, matching the outer edges. If the width
    /// were 2, an area at (0,0,100,50) in a 200x50 edit area gets insets left 4, top 4, right 2,
    /// bottom 4, and is drawn 94x42 at (4,4).
    /// </summary>
    private Thickness CalcMargin(Rect rect)
    {
        var separator_linewidth = GridCustomizeState.Constants.SeparatorLineWidth;
        double margin_left = separator_linewidth;
        double margin_top = separator_linewidth;
        double margin_right = separator_linewidth;
        double margin_bottom = separator_linewidth;
        if (rect.Left == 0) margin_left += separator_linewidth;
        if (rect.Top == 0) margin_top += separator_linewidth;
        if (rect.Right == state_.EditAreaSize.Width) margin_right += separator_linewidth;
        if (rect.Bottom == state_.EditAreaSize.Height) margin_bottom += separator_linewidth;

        return new Thickness(margin_left, margin_top, margin_right, margin_bottom);
    }

    private static class Constants
    {
        public static Color AreaColor = Color.FromArgb("#9986B2DF");
        public static Color NewSeparatorColor = Color.FromArgb("#99FF2222");
        public static Color NewSeparatorInvalidColor = Color.FromArgb("#99696969");

        public static Color FocusedAreaColor = AreaColor;
        public static Color FocusedSeparatorColor = NewSeparatorColor;
    }
}
