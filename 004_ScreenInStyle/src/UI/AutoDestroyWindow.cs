/*
 * A window with an empty page that asks the current application to close it as soon as it is
 * activated.
 */
namespace ScreenInStyle.UI;

class AutoDestroyWindow : Window
{
    public AutoDestroyWindow() : base(new ContentPage())
    {
    }

    protected override void OnCreated()
    {
        base.OnCreated();
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        Microsoft.Maui.Controls.Application.Current?.CloseWindow(this);
    }
}
