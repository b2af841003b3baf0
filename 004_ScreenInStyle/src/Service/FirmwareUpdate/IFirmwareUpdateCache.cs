using System.Threading.Tasks;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Manifest and EFW2 cache over the update source.
    /// </summary>
    internal interface IFirmwareUpdateCache
    {
        /// <summary>
        /// Returns the product's validated manifest, from the cache while it is fresh unless
        /// <paramref name="forceRefresh"/> is set.
        /// </summary>
        Task<ManifestResolutionResult> ResolveManifestAsync(string productCode, bool forceRefresh);

        /// <summary>
        /// Returns the local path of the package's EFW2 file, fetching it when it is not cached;
        /// null when it cannot be had.
        /// </summary>
        Task<string> EnsureEfw2CachedAsync(string productCode, PackageEntry package);

        void CleanupExpiredCache();

        void InvalidateAllCache();
    }
}
