/*
 * Two-uint sequential struct passed to and read back from the native hotkey calls.
 */
using System.Runtime.InteropServices;

namespace ScreenInStyle.Hotkey.Platform;


[StructLayout(LayoutKind.Sequential)]
internal record struct EventHotKeyID(uint Signeture, uint Id);
