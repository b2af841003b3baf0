namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal enum ManifestResolutionStatus
    {
        /// <summary>
        /// A valid manifest for the product is available.
        /// </summary>
        Available,

        /// <summary>
        /// The update source holds no manifest for the product.
        /// </summary>
        NoUpdate,

        /// <summary>
        /// The manifest could not be read or did not pass validation.
        /// </summary>
        Failure,
    }
}
