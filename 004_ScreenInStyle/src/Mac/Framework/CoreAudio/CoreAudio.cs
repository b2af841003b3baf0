using System.Runtime.InteropServices;
using CoreFoundation;

namespace ScreenInStyle.Mac.Framework.CoreAudio;

/// <summary>
/// Thin wrappers over the CoreAudio property API. Each overload picks how the returned bytes are
/// read: as a list of 32-bit values, as one object ID, or as a CFString.
/// </summary>
internal class CoreAudio
{
    #region Delegated methods

    /// <summary>
    /// Asks for the byte size first, then reads into a uint array of size / 4 elements. Integer
    /// division drops any trailing bytes short of a full 32-bit value. A size of 0 gives an empty
    /// array.
    /// </summary>
    public static void AudioObjectGetPropertyData(AudioObjectID in_object_id, AudioObjectPropertyAddress in_address, out System.Collections.Generic.IEnumerable<uint> values)
    {
        // First, get the required buffer size
        NativeMethods.AudioObjectGetPropertyDataSize(in_object_id, ref in_address, 0, IntPtr.Zero, out var size).ThrowIfFailed();

        // Create array of uint32 based on size
        uint[] outValues = new uint[(int)(size / sizeof(uint))];

        // Pin array to create pointer
        var gcHandle = GCHandle.Alloc(outValues, GCHandleType.Pinned);

        // The array stays pinned until the native call has written into it. The finally block
        // frees the pin even when ThrowIfFailed throws.
        try {
            // Get the actual data
            NativeMethods.AudioObjectGetPropertyData(in_object_id, ref in_address, 0, IntPtr.Zero, ref size, Marshal.UnsafeAddrOfPinnedArrayElement(outValues, 0)).ThrowIfFailed();

            // Assigned only after a successful read. On failure the exception propagates and no
            // values are returned.
            values = outValues;
        } finally {
            // Free the pinned handle
            gcHandle.Free();
        }
    }

    /// <summary>
    /// Reads a single 32-bit value into a uint and wraps it as an AudioObjectID. A failing status
    /// from either native call throws.
    /// </summary>
    public static void AudioObjectGetPropertyData(AudioObjectID in_object_id, AudioObjectPropertyAddress in_address, out AudioObjectID value)
    {
        // First, get the required buffer size
        NativeMethods.AudioObjectGetPropertyDataSize(in_object_id, ref in_address, 0, IntPtr.Zero, out var size).ThrowIfFailed();

        // Get the actual data
        NativeMethods.AudioObjectGetPropertyData(in_object_id, ref in_address, 0, IntPtr.Zero, ref size, out uint val).ThrowIfFailed();

        // Create AudioObjectID based on value
        value = new AudioObjectID(val);
    }

    /// <summary>
    /// Unlike the other overloads, a failing native status is returned rather than thrown, so
    /// callers must check it. A null string after a successful call still throws.
    /// </summary>
    public static OSStatus AudioObjectGetPropertyData(AudioObjectID in_object_id, AudioObjectPropertyAddress in_address, out string value)
    {
        // Get the actual data
        var size = (uint)IntPtr.Size;
        // The data size is the size of one pointer, because the property yields a CFString
        // reference rather than inline bytes.
        var result = NativeMethods.AudioObjectGetPropertyData(in_object_id, ref in_address, 0, IntPtr.Zero, ref size, out nint out_data);
        // On failure the out value is the empty string and the status is handed back unchanged.
        if (!result.IsSuccessful) {
            value = string.Empty;
            return result;
        }

        // CFStringを文字列として取得する。CFStringはC#の文字列クラスstringに変換する
        var val = CFString.FromHandle(out_data, true)?.ToString();
        // A successful status with a handle that converts to null is treated as an error and
        // throws, not reported through the returned status.
        if (val == null) {
            throw new Exception("Failed to get the property data.");
        }

        value = val;

        return result;
    }

    #endregion

    /// <summary>
    /// Native methods for CoreAudio.
    /// </summary>
    private class NativeMethods
    {
        /// <summary>
        /// Gets the size of the property data.
        /// </summary>
        /// <param name="in_object_id">AudioObjectID.</param>
        /// <param name="in_address">AudioObjectPropertyAddress.</param>
        /// <param name="in_qualifier_data_size">Qualifier data size.</param>
        /// <param name="in_qualifier_data">Qualifier data.</param>
        /// <param name="out_dataSize">Output data size.</param>
        /// <returns>Result.</returns>
        [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio")]
        public extern static OSStatus AudioObjectGetPropertyDataSize(
            AudioObjectID in_object_id,
            ref AudioObjectPropertyAddress in_address,
            uint in_qualifier_data_size,
            IntPtr in_qualifier_data,
            out uint out_dataSize);

        /// <summary>
        /// Gets the property data.
        /// </summary>
        /// <param name="in_object_id">AudioObjectID.</param>
        /// <param name="in_address">AudioObjectPropertyAddress.</param>
        /// <param name="in_qualifier_data_size">Qualifier data size.</param>
        /// <param name="in_qualifier_data">Qualifier data.</param>
        /// <param name="io_data_size">Input/output data size.</param>
        /// <param name="out_data">Output data.</param>
        /// <returns>Result.</returns>
        [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio")]
        public extern static OSStatus AudioObjectGetPropertyData(
            AudioObjectID in_object_id,
            ref AudioObjectPropertyAddress in_address,
            uint in_qualifier_data_size,
            IntPtr in_qualifier_data,
            ref uint io_data_size,
            IntPtr out_data);

        /// <summary>
        /// Gets the property data.
        /// </summary>
        /// <param name="in_object_id">AudioObjectID.</param>
        /// <param name="in_address">AudioObjectPropertyAddress.</param>
        /// <param name="in_qualifier_data_size">Qualifier data size.</param>
        /// <param name="in_qualifier_data">Qualifier data.</param>
        /// <param name="io_data_size">Input/output data size.</param>
        /// <param name="out_data">Output data.</param>
        /// <returns>Result.</returns>
        [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio")]
        public extern static OSStatus AudioObjectGetPropertyData(
            AudioObjectID in_object_id,
            ref AudioObjectPropertyAddress in_address,
            uint in_qualifier_data_size,
            IntPtr in_qualifier_data,
            ref uint io_data_size,
            out nint out_data);

        /// <summary>
        /// Gets the property data.
        /// </summary>
        /// <param name="in_object_id">AudioObjectID.</param>
        /// <param name="in_address">AudioObjectPropertyAddress.</param>
        /// <param name="in_qualifier_data_size">Qualifier data size.</param>
        /// <param name="in_qualifier_data">Qualifier data.</param>
        /// <param name="io_data_size">Input/output data size.</param>
        /// <param name="out_data">Output data.</param>
        /// <returns>Result.</returns>
        [DllImport("/System/Library/Frameworks/CoreAudio.framework/CoreAudio")]
        public extern static OSStatus AudioObjectGetPropertyData(
            AudioObjectID in_object_id,
            ref AudioObjectPropertyAddress in_address,
            uint in_qualifier_data_size,
            IntPtr in_qualifier_data,
            ref uint io_data_size,
            out uint out_data);
    }
}
