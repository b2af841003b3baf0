/*
 * Declares pointer-over and pointer-out events on the button for this partial.
 */
using Microsoft.Maui.Controls;

namespace ScreenInStyle.UI.Components;

public partial class SisButton : ContentView
{
    public event EventHandler? PointerOver;

    public event EventHandler? PointerOut;
}
