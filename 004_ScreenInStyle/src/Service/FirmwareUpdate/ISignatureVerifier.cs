using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Checks the signature that a manifest package carries.
    /// </summary>
    internal interface ISignatureVerifier
    {
        bool Verify(ManifestJson manifest, PackageEntry package);
    }
}
