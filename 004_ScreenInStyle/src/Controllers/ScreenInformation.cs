/*
 * Wraps the static Windows Forms Screen lookups behind IScreenInformation, returning every screen
 * or the screen that contains a given point.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScreenInStyle.Controllers
{
    public class ScreenInformation : IScreenInformation
    {
        public IEnumerable<Screen> AllScreens()
        {
            return Screen.AllScreens;
        }

        public Screen FromPoint(Point point)
        {
            return Screen.FromPoint(point);
        }
    }
}
