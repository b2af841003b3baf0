using System.Drawing;
using ScreenInStyle.Models.Slicer;

namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// The window on which a custom layout is edited (OverlayCustomLayoutWindow).
    /// </summary>
    public interface IPreviewScreenCutromLayoutEdit
    {
        bool IsVisible { get; }

        void SetLayout(SlicerScreenCustomLayoutEdit layout);

        void SetDevideBar(Point point, bool isHorizontal);

        void HighlightPosition(Point pt);
    }
}
