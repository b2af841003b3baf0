/*
 * Starts the application by setting Json.NET defaults, arming a one-shot three-minute timer and
 * creating the AppController. Only when the controller's start succeeds does it switch to explicit
 * shutdown and put up the tray icon. The controller and the icon are exposed through static
 * properties, so the tray menu, the windows and LogManager all reach them through App. On exit the
 * icon is disposed first and then the controller.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using ScreenInStyle.Controllers;
using ScreenInStyleCommon.Resources.Strings;
using System;
using System.Security;
using System.Windows.Threading;

namespace ScreenInStyle
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App
    {
        private static AppController _appController = null;
        public static AppController appController => _appController;
        private DispatcherTimer _dispatcherTimer = null;

        private static NotifyIconWrapper _notifyIcon = null;
        public static NotifyIconWrapper notifyIcon => _notifyIcon;

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Any JsonConvert call made without its own settings picks up this MaxDepth of 128.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { MaxDepth = 128 };
            base.OnStartup(e);

            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _dispatcherTimer.Interval = new TimeSpan(0, 3, 0);
            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            _dispatcherTimer.Start();

            _appController = new AppController();
            // If start returns false, the default shutdown mode stays and no tray icon exists, so
            // the null-conditional dispose in OnExit matters.
            if (_appController.start())
            {
                try
                {
                    // With OnExplicitShutdown, closing every window does not end the process, so
                    // exit has to call Shutdown.
                    ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                }
                catch (Exception ex)
                {
                    appController.logController.logger.Error("0", ex);
                }

                _notifyIcon = new NotifyIconWrapper();
                if (_notifyIcon == null)
                {
                    appController.logController.logger.Error("1");
                }
            }
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);

            _notifyIcon?.Dispose();

            _appController.Dispose();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the recreation run once, about three minutes after startup.
            _dispatcherTimer.Stop();

            if (_notifyIcon != null)
            {
                //Windowsのプロセスが死んでしまうとなぜかStart Menuが適切に画面遷移しなくなるので
                //エラー発生する前に再作成しておく。
                _notifyIcon.Dispose();
                // The new wrapper reads the my-color config again, so an enabled state set earlier
                // through toogleMyColorSettingMenuItem is replaced by the config value.
                _notifyIcon = new NotifyIconWrapper();
            }
        }
    }
}
