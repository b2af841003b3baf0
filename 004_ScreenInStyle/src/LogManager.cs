/*
 * Gives static access to app-wide services. Application forwards Quit to the controller's ExitApp
 * and passes Dispatcher and Shutdown through to WPF. LogManager returns either the controller's
 * shared logger or a log4net logger per type. Quit and GetCurrentClassLogger need OnStartup to
 * have created the controller.
 */
using log4net;
using System.Windows;

namespace ScreenInStyle
{
    public class Application
    {
        public static Application Current { get; } = new Application();

        public void Quit()
        {
            App.appController.ExitApp();
        }

        public System.Windows.Threading.Dispatcher Dispatcher => System.Windows.Application.Current.Dispatcher;

        public void Shutdown()
        {
            System.Windows.Application.Current.Shutdown();
        }
    }

    public class LogManager
    {
        public static ILog GetCurrentClassLogger()
        {
            return App.appController.logController.logger;
        }

        public static ILog GetLogger(System.Type type)
        {
            return log4net.LogManager.GetLogger(type);
        }
    }
}
