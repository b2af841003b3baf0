namespace ScreenInStyle.UI;

/// <summary>
/// Shell navigation of the main window.
/// </summary>
public interface INavigationService
{
    Task GoToAsync(ShellNavigationState state);

    Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters);
}
