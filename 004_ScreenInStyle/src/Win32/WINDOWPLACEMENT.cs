using System.Runtime.InteropServices;

namespace ScreenInStyle.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int Length;
        public int Flags;
        public int ShowCmd;
        public POINT MinPosition;
        public POINT MaxPosition;
        public RECT NormalPosition;

        /// <summary>
        /// Get/SetWindowPlacement need Length set, so new WINDOWPLACEMENT() sets it.
        /// </summary>
        public WINDOWPLACEMENT()
        {
            Length = Marshal.SizeOf<WINDOWPLACEMENT>();
        }
    }
}
