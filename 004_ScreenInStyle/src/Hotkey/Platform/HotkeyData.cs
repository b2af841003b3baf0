/*
 * Record pairing a native hotkey handle with its EventHotKeyID, exposed as INativeHotkeyData.
 */
namespace ScreenInStyle.Hotkey.Platform
{
    internal record HotkeyData(nint Handle, EventHotKeyID HotkeyId) : INativeHotkeyData;
}
