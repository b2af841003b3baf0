namespace ScreenInStyle.Libs.Emerror
{
    /// <summary>
    /// Error code shared by the monitor libraries (emc64, mctrl64, fwupdate64, libcolour).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// 32-bit result of every native call; only EM_SUCCESS means success.
        /// </summary>
        public enum EmError : uint
        {
            EM_SUCCESS = 0,
            EM_FAILED = 1,
            EM_UNSUPPORTED = 2,
            EM_CANCELED = 3,
            EM_NO_MORE_DATA = 4,
        }

        public static bool EmSUCCEEDED(EmError error)
        {
            return error == EmError.EM_SUCCESS;
        }

        public static bool EmFAILED(EmError error)
        {
            return !EmSUCCEEDED(error);
        }
    }
}
