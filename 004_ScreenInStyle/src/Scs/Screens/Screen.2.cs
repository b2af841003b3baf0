/*
 * Reports the iOS main screen's size: PrimaryScreen returns a new, stateless Screen, whose Bounds
 * reads UIScreen.MainScreen's width and height through GetScaledCoordinates on every access.
 */
namespace Scs.Screens
{
    public class Screen
    {
        static public Screen PrimaryScreen
        {
            // Each call creates a new instance; none holds state, so they all report the same
            // values.
            get { return new Screen(); }
        }

        public Bounds Bounds
        {
            get
            {
                var width = Microsoft.Maui.Platform.UIHelpers.GetScaledCoordinates(UIKit.UIScreen.MainScreen.Bounds.Width);
                var height = Microsoft.Maui.Platform.UIHelpers.GetScaledCoordinates(UIKit.UIScreen.MainScreen.Bounds.Height);
                return new Bounds() { Height = height, Width = width };
            }
        }
    }
}
