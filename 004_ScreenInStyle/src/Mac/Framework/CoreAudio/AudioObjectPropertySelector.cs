/*
 * Audio property selectors as fixed uint constants, each with an explicit value.
 */
namespace ScreenInStyle.Mac.Framework.CoreAudio;

/// <summary>
/// オーディオオブジェクトのプロパティセレクタ
/// </summary>
internal enum AudioObjectPropertySelector : uint
{
    DefaultOutputDevice = 1682929012,
    Devices = 1684370979,
    DeviceUID = 1969841184
}
