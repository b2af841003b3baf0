namespace ZenlaLio
{
    partial class Umc
    {
        #region void ML_SetLogLevel(int level);
        /// <summary>
        /// Sets log level settings
        /// </summary>
        /// <param name="level">
        /// - 3: Error information is output.
        /// - 4: Error information and abnormal system information are output.
        /// - 5: Error information, abnormal system information, and other system information are output.
        /// - 6: Error information, abnormal system information, other system information, and debug information are output.
        /// </param>
        public static void ML_SetLogLevel(int level) { }
        #endregion
    }
}
