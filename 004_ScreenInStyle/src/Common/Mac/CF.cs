using System.Runtime.InteropServices;

namespace ScreenInStyle.Common.Mac
{
    /// <summary>
    /// CoreFoundation の関数
    /// </summary>
    static class CF
    {
        /// <summary>
        /// CFSTR() と同じ定数 CFString を作る (解放不要)
        /// </summary>
        [DllImport(LibPath.LIB_PATH_COREFOUNDATION, EntryPoint = "__CFStringMakeConstantString")]
        public static extern IntPtr MakeConstantCFString(string c_str);

        [DllImport(LibPath.LIB_PATH_COREFOUNDATION)]
        public static extern void CFRelease(IntPtr cf);
    }
}
