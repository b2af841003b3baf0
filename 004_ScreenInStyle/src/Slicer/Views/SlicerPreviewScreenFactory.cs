using ScreenInStyle.UI;

namespace ScreenInStyle.Slicer.Views
{
    /// <summary>
    /// Each call builds a new, separate preview window; it is opened only when Create is called on
    /// it.
    /// </summary>
    internal class SlicerPreviewScreenFactory : ISlicerPreviewScreenFactory
    {
        public IPreviewScreen NewPreviewScreen(bool close_on_click = false, GeneralWindow? place_to_behind_to = null)
        {
            return new PreviewWindow(close_on_click, place_to_behind_to);
        }
    }
}
