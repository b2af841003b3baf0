using System.Drawing;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Slicer;

/// <summary>
/// A window of another application that the Slicer can place into a region.
/// </summary>
public interface IWindow
{
    INativeWindow NativeWindow { get; }

    Rectangle Place { get; }

    bool Placeable { get; }

    void PlaceTo(Rectangle region, Screen screen);
}

/// <summary>
/// The platform's window behind an <see cref="IWindow"/>.
/// </summary>
public interface INativeWindow
{
    IntPtr Handle { get; }

    Rectangle Place { get; set; }

    bool Placeable { get; }

    void PlaceTo(Rectangle region, Screen screen);
}
