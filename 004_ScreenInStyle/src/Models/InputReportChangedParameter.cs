using System;

namespace ScreenInStyle.Models
{
    /// <summary>
    /// First byte of a monitor button report: which settings the buttons changed.
    /// </summary>
    [Flags]
    public enum InputReportChangedParameter : byte
    {
        None = 0x00,
        Color = 0x01,
    }

    /// <summary>
    /// Pressed-key code of a monitor button report, one bit per front button.
    /// </summary>
    [Flags]
    public enum PressedKey : ushort
    {
        None = 0x0000,
        Key1 = 0x0001,
        Key2 = 0x0002,
        Key3 = 0x0004,
        Key4 = 0x0008,
        Key5 = 0x0010,
        Key6 = 0x0020,
        Key7 = 0x0040,
        Key8 = 0x0080,
    }
}
