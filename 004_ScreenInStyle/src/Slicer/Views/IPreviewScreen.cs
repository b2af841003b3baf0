using ScreenInStyle.UI;

namespace ScreenInStyle.Slicer.Views
{
    /// <summary>
    /// The overlay that shows a screen's layout regions while a window is dragged.
    /// </summary>
    public interface IPreviewScreen
    {
        void SetLayout(SlicerScreen scr);

        void Create();

        void Destroy();

        void ShowPreview();

        void HidePreview();

        void HighlightPosition(System.Drawing.Point point);
    }

    public interface ISlicerPreviewScreenFactory
    {
        IPreviewScreen NewPreviewScreen(bool close_on_click = false, GeneralWindow? place_to_behind_to = null);
    }
}
