/*
 * Holds marker points in DragPoints and draws each one as an outlined circle of MarkerSize;
 * SetMarker replaces the list with one point and ClearMarker empties it, so nothing is drawn.
 */
namespace ScreenInStyle.UI.Contents
{
    public class GraphicsDrawable : IDrawable
    {
        public List<PointF> DragPoints { get; set; } = new();

        public float MarkerSize = 10;
        public void ClearMarker()
        {
            DragPoints.Clear();
        }
        public void SetMarker(PointF point)
        {
            DragPoints.Clear();
            DragPoints.Add(point);
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            canvas.StrokeColor = Color.Parse("#3F3F40");
            canvas.StrokeSize = 2;

            foreach (var point in DragPoints)
            {
                // Offsets by half the size so the circle is centred on the point.
                canvas.DrawEllipse(point.X - MarkerSize / 2, point.Y - MarkerSize / 2, MarkerSize, MarkerSize);
            }
        }
    }
}
