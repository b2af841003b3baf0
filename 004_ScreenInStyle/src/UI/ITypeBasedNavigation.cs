namespace ScreenInStyle.UI;

/// <summary>
/// Pushes pages by their type onto a navigation stack (the update wizard's NavigationPage).
/// </summary>
public interface ITypeBasedNavigation
{
    Task PushAsync(Type page_type, bool animated);
}
