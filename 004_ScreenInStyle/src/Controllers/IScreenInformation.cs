using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// The screens of the desktop, as the Slicer and the pointer utility look them up.
    /// </summary>
    public interface IScreenInformation
    {
        IEnumerable<Screen> AllScreens();

        /// <summary>
        /// The screen that contains the point, or the nearest one when none does.
        /// </summary>
        Screen FromPoint(Point point);
    }
}
