using UIKit;

namespace ScreenInStyle;

public class Program
{
    // This is the main entry point of the application.
    static void Main(string[] args)
    {
        // Starts the UIKit run loop with AppDelegate; it does not return while the app runs.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
