using System.Drawing;

namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// The window on which a custom layout is edited (OverlayCustomLayoutWindow).
    /// </summary>
    public interface IPreviewScreenCutromLayoutEdit
    {
        bool IsVisible { get; }

        void SetDevideBar(Point point, bool isHorizontal);

        void HighlightPosition(Point pt);
    }
}
