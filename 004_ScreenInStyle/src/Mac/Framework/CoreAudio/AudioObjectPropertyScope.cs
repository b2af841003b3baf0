/*
 * Audio property scopes as fixed uint constants; values are explicit, not sequential.
 */
namespace ScreenInStyle.Mac.Framework.CoreAudio;

/// <summary>
/// オーディオオブジェクトのプロパティスコープ
/// </summary>
internal enum AudioObjectPropertyScope : uint
{
    Global = 1735159650,
    Input = 1768845428,
    Output = 1869968496,
    PlayThrough = 1886679669
}
