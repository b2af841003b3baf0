using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using UIKit;

namespace ScreenInStyle.UI.Common;

/// <summary>
/// Picker handler whose wheel is driven by <see cref="PickerSource"/>: the picker follows the wheel as it turns
/// (<see cref="UpdateImmediately"/>).
/// </summary>
public class MyPickerHandler : PickerHandler
{
    /// <summary>
    /// True: the selection changes while the wheel turns.
    /// </summary>
    public bool UpdateImmediately { get; set; } = true;

    public new MauiPicker? PlatformView => base.PlatformView as MauiPicker;

    protected override object CreatePlatformView()
    {
        var picker_view = new UIPickerView();
        var platform_picker = new MauiPicker(picker_view);
        picker_view.Model = new PickerSource(this);
        return platform_picker;
    }
}
