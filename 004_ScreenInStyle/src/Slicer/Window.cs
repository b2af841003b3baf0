/*
 * Adapts an INativeWindow to IWindow by forwarding bounds, placeability and placement to it; the
 * private Place setter leaves PlaceTo as the only public way to move the window.
 */
using System.Drawing;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Slicer;

internal class Window : IWindow
{
    public INativeWindow NativeWindow { get; private set; }
    public Rectangle Place
    {
        get => NativeWindow.Place;
        private set => NativeWindow.Place = value;
    }
    public bool Placeable => NativeWindow.Placeable;

    public Window(INativeWindow native_window)
    {
        NativeWindow = native_window;
    }

    public void PlaceTo(Rectangle region, Screen screen) => NativeWindow.PlaceTo(region, screen);
}
