namespace ZenlaLio
{
    /// <summary>
    /// Result codes of the native emc64 library (EM_ERROR, 32-bit). EM_SUCCESS is 0.
    /// </summary>
    public enum EmError : uint
    {
        EM_SUCCESS = 0,
        EM_FAILED = 1,
        EM_UNSUPPORTED = 2,
        EM_CANCELED = 3,
        EM_NO_MORE_DATA = 4,
        /// <summary>
        /// The function exists but the monitor's current mode cannot answer it.
        /// </summary>
        UnsupportedInModeSkipFlagCheck = 5,
    }
}
