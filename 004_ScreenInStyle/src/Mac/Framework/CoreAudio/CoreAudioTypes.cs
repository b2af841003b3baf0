using System.Runtime.InteropServices;

namespace ScreenInStyle.Mac.Framework.CoreAudio;

/// <summary>
/// CoreAudio の結果コード (0 が成功)
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct OSStatus(int Value)
{
    public bool IsSuccessful => Value == 0;

    public void ThrowIfFailed()
    {
        if (!IsSuccessful)
        {
            throw new InvalidOperationException($"CoreAudio error: {Value}");
        }
    }
}

/// <summary>
/// オーディオオブジェクトの ID
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct AudioObjectID(uint Value)
{
    /// <summary>
    /// kAudioObjectSystemObject
    /// </summary>
    public static readonly AudioObjectID SystemObject = new(1);
}

/// <summary>
/// AudioObjectPropertyAddress (mSelector, mScope, mElement)
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal record struct AudioObjectPropertyAddress(
    AudioObjectPropertySelector Selector,
    AudioObjectPropertyScope Scope,
    AudioObjectPropertyElement Element);
