namespace ScreenInStyle.Views.Common
{
    using System.Windows;

    /// <summary>
    /// Defines options that can be modified via <see cref="DpiSupportBase"/>.
    /// </summary>
    public struct DpiSupportOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to fix window positioning to center on screen on application startup.
        /// </summary>
        /// <remarks>
        /// This option is added to circumstances where the application does not place correctly on multi DPI monitor configurations.
        /// </remarks>
        public bool FixCenterOnStartup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to move window to target screen using basic scaling on DPI change.
        /// </summary>
        public bool HandleWindowPlacementOnDpiChange { get; set; }

        /// <summary>
        /// Gets or sets the fixed size of a window that can not be resized by the user.
        /// </summary>
        public Size FixedWindowSize { get; set; }

        /// <summary>
        /// Gets default dpi support options.
        /// </summary>
        public static DpiSupportOptions Default => new DpiSupportOptions
        {
            FixCenterOnStartup = false,
            HandleWindowPlacementOnDpiChange = true,
            FixedWindowSize = Size.Empty,
        };

        /// <summary>
        /// Gets dpi support options for non-user resizable windows.
        /// </summary>
        public static DpiSupportOptions NoResize => new DpiSupportOptions
        {
            FixCenterOnStartup = false,
            HandleWindowPlacementOnDpiChange = false,
            FixedWindowSize = Size.Empty,
        };
    }
}
