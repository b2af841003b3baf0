/*
 * Audio property element backed by uint; Main is 0.
 */
namespace ScreenInStyle.Mac.Framework.CoreAudio;

/// <summary>
/// オーディオオブジェクトのプロパティ要素
/// </summary>
internal enum AudioObjectPropertyElement : uint
{
    Main = 0
}
