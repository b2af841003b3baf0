/*
 * Wraps a raw accessibility element handle as a placeable window. Every property access builds a
 * fresh AXUIElementRef from the stored handle and reads or writes position and size through the AX
 * helpers, so nothing is cached between calls.
 */
using System.Drawing;
using ScreenInStyle.Mac.Framework;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.Slicer;

internal class NativeWindow(IntPtr native_handle) : INativeWindow
{
    #region INativeWindow implement

    public IntPtr Handle { get; private set; } = native_handle;

    public Rectangle Place
    {
        get => GetPosition();
        set => SetPosition(value);
    }

    public bool Placeable => IsPlaceable();

    public void PlaceTo(Rectangle region, Screen screen) => PlatformPlaceTo(region, screen);

    #endregion

    #region Native implement

    /// <summary>
    /// A window counts as placeable only when both its position and its size can be set; one alone
    /// is not enough.
    /// </summary>
    private bool IsPlaceable()
    {
        var element = new AXUIElementRef(Handle);
        return element.IsAttributeSettable(AXAttributes.Position) && element.IsAttributeSettable(AXAttributes.Size);
    }

    private Rectangle GetPosition()
    {
        var element = new AXUIElementRef(Handle);
        var pos = AX.GetPosition(element);
        var size = AX.GetSize(element);
        // The casts truncate fractional coordinates toward zero, so 10.7 becomes 10.
        return new((int)pos.X, (int)pos.Y, (int)size.Width, (int)size.Height);
    }

    private void SetPosition(Rectangle position)
    {
        var element = new AXUIElementRef(Handle);
        AX.SetPosition(element, new((float)position.X, (float)position.Y));
        AX.SetSize(element, new((float)position.Width, (float)position.Height));
    }

    /// <summary>
    /// The screen argument is not used; placement just assigns the region through the Place setter.
    /// </summary>
    private void PlatformPlaceTo(Rectangle region, Screen screen)
    {
        Place = region;
    }

    #endregion
}
