/*
 * Modifier flags occupy bits 16 to 23; DeviceIndependentModifierFlags is 0xFFFF0000, so ANDing
 * with it keeps all of them.
 */
namespace ScreenInStyle.Mac.Framework;

/// <summary>
/// イベントの修飾キーフラグ
/// </summary>
[Flags]
public enum NSEventModifierFlags : ulong
{
    AlphaShiftKey = 65536,
    ShiftKey = 131072,
    ControlKey = 262144,
    AlternateKey = 524288,
    CommandKey = 1048576,
    NumericPadKey = 2097152,
    HelpKey = 4194304,
    FunctionKey = 8388608,
    DeviceIndependentModifierFlags = 4294901760
}
