namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// What the stored manifest fields of a ProductCheckState hold.
    /// </summary>
    internal enum ManifestCacheStatus
    {
        /// <summary>
        /// Nothing cached.
        /// </summary>
        None,

        /// <summary>
        /// ManifestText holds a manifest that passed validation.
        /// </summary>
        Available,

        /// <summary>
        /// The update source had no manifest for the product when it was last read.
        /// </summary>
        NoUpdate,
    }
}
