namespace ZenlaLio
{
    partial class Emc
    {
        #region void EMC_SetLogFilePath(string file_name);
        /// <summary>
        /// This macro API sets log file output path.
        /// </summary>
        /// <param name="file_name">Specifies log file path.</param>
        public static void EMC_SetLogFilePath(string file_name) { }
        #endregion
    }
}
