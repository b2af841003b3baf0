using System.Drawing;
using System.Windows.Forms;
using ScreenInStyle.Models.Common;
using ScreenInStyle.Views.Slicer;

namespace ScreenInStyle.Models.Slicer
{
    /// <summary>
    /// One monitor while a custom layout is edited on it: the layout being edited (replaced by the
    /// edit window after each change) and the edit window that draws it.
    /// </summary>
    public class SlicerScreenCustomLayoutEdit
    {
        public Screen Screen { get; }

        public ILayout Layout { get; set; }

        public SlicerScreenCustomLayoutEdit(Screen screen, ILayout layout, IPreviewScreenCutromLayoutEdit previewScreen)
        {
            preview = previewScreen;
            Screen = screen;
            Layout = layout;
        }

        /// <summary>
        /// Moves the divide bar to the cursor, horizontal or vertical, and highlights the region
        /// under it. The point is in screen coordinates.
        /// </summary>
        public void RefreshMousePoint(Point cursorPoint, bool isHorizontal)
        {
            preview.SetDevideBar(cursorPoint, isHorizontal);
            preview.HighlightPosition(cursorPoint);
        }

        private readonly IPreviewScreenCutromLayoutEdit preview;
    }
}
