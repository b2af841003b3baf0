namespace ScreenInStyle.UI;

/// <summary>
/// Opens and closes the program's windows; the main window hosts AppShell.
/// </summary>
public interface IWindowService
{
    void OpenWindow(Window window);

    void CloseWindow(Window window);

    void OpenMainWindow();

    Window CreateMainWindow();

    Window? GetMainWindow();

    void SetMainWindowFrontMost(bool front_most);
}
