/*
 * Opens, closes, finds and raises the app's main window, which is whichever window hosts an
 * AppShell page. OpenMainWindow checks in order: an active update wizard is activated first, then
 * an existing main window is raised, and only otherwise is a new fixed-size frameless window
 * created and opened. Methods read Application.Current and skip their window operations when it is
 * null.
 */
using ScreenInStyle.UI.Contents.SoftwareUpdateWizard;

namespace ScreenInStyle.UI
{
    public class WindowService: IWindowService
    {
        public void OpenWindow(Window window)
        {
            Application.Current?.OpenWindow(window);
        }
        public void CloseWindow(Window window)
        {
            Application.Current?.CloseWindow(window);
        }
        public void OpenMainWindow()
        {
            var window = GetMainWindow();

            var wizard_manager = ServiceLocator.GetService<ISoftwareUpdateWizardManager>();
            // An active wizard takes precedence even when a main window already exists.
            if (wizard_manager is not null && wizard_manager.IsWizardActive)
            {
                wizard_manager.ActivateWizard();
                return;
            }

            if (window is not null)
            {
                (window as FramelessWindow)?.BringToFront();
                return;
            }

            var new_window = CreateMainWindow();
            Application.Current?.OpenWindow(new_window);
        }

        public Window CreateMainWindow()
        {
            var window = new FramelessWindow(ServiceLocator.GetService<AppShell>(), false)
            {
                FixedWindowSize = new Size(1056, 650),
                TrafficLightPosition = new Point(12, 30),
                MaximizeButtonEnabled = false
            };
            // Raises the window once its platform instance is ready.
            window.PlatformInstanceReady += (e, o) =>
            {
                window.BringToFront();
            };

            return window;
        }

        public Window? GetMainWindow()
        {
            var app = Application.Current;
            if (app is null)
            {
                return null;
            }
            return app.Windows.FirstOrDefault(x => x.Page is AppShell);
        }

        public void SetMainWindowFrontMost(bool front_most)
        {
            // Only a GeneralWindow gets FrontMost set; any other window type hosting AppShell is
            // left unchanged.
            if (Application.Current?.Windows.Any(x => x.Page is AppShell) == true
                && Application.Current?.Windows.FirstOrDefault(x => x.Page is AppShell) is GeneralWindow window)
            {
                window.FrontMost = front_most;
            }
        }
    }
}
