using ScreenInStyle.Models.Slicer;

namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// A screen overlay that previews the slicer layout of one monitor.
    /// </summary>
    public interface IPreviewScreen
    {
        bool IsVisible { get; }

        void SetLayout(SlicerScreen layout);

        void HighlightPosition(System.Drawing.Point pt);

        void ShowPreview();

        void HidePreview();

        void ClosePreview();
    }
}
