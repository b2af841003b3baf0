/*
 * Holds what a volume or brightness on-screen display shows: SetValue stores kind, number and fill
 * fraction, and generated change notifications refresh the icon flags and slider rectangle.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace ScreenInStyle.UI.Contents.HotkeyOsd;

public partial class OsdViewViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVolumeIconVisible), nameof(IsMutedVolumeIconVisible), nameof(IsBrightnessIconVisible))]
    private OsdType type;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVolumeIconVisible), nameof(IsMutedVolumeIconVisible))]
    private int displayValue;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SliderRectangle))]
    private double sliderPercentage;

    public bool IsVolumeIconVisible => (Type == OsdType.Volume) && (DisplayValue > 0);
    /// <summary>
    /// Zero or a negative volume shows the muted icon instead.
    /// </summary>
    public bool IsMutedVolumeIconVisible => (Type == OsdType.Volume) && (DisplayValue <= 0);
    public bool IsBrightnessIconVisible => (Type == OsdType.Brightness);
    /// <summary>
    /// A fraction of 0.4 gives a rectangle 0.4 wide and 1 high.
    /// </summary>
    public Microsoft.Maui.Graphics.Rect SliderRectangle => new Microsoft.Maui.Graphics.Rect(0, 0, SliderPercentage, 1);

    public void SetValue(ScreenInStyle.UI.Contents.HotkeyOsd.OsdType type, int display_value, double slider_percentage)
    {
        Type = type;
        DisplayValue = display_value;
        // Clamped, so 1.3 becomes 1 and -0.2 becomes 0.
        SliderPercentage = Math.Clamp(slider_percentage, 0, 1);
    }
}
