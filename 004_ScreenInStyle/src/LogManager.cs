using log4net;
using System.Windows;

namespace ScreenInStyle
{
    /// <summary>
    /// Shadows System.Windows.Application inside this namespace. Both shims need App.appController
    /// already set.
    /// </summary>
    public class Application
    {
        public static Application Current { get; } = new Application();

        public void Quit()
        {
            App.appController.ExitApp();
        }
    }

    public class LogManager
    {
        public static ILog GetCurrentClassLogger()
        {
            return App.appController.logController.logger;
        }
    }
}
