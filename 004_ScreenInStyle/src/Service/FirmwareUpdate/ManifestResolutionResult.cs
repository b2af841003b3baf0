/*
 * Immutable outcome of manifest resolution: Available carries a manifest, while NoUpdate and
 * Failure return shared instances with a null Manifest. The private constructor limits creation to
 * these three factories, so Manifest is set only through Available and should be read only when
 * Status is Available.
 */
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal sealed class ManifestResolutionResult
    {
        /// <summary>
        /// Shared because these results carry no data, so repeated NoUpdate() or Failure() calls
        /// return the same reference.
        /// </summary>
        public static readonly ManifestResolutionResult NoUpdateResult =
            new ManifestResolutionResult(ManifestResolutionStatus.NoUpdate, manifest: null);

        public static readonly ManifestResolutionResult FailureResult =
            new ManifestResolutionResult(ManifestResolutionStatus.Failure, manifest: null);

        private ManifestResolutionResult(ManifestResolutionStatus status, ManifestJson manifest)
        {
            Status = status;
            Manifest = manifest;
        }

        public ManifestResolutionStatus Status { get; }

        public ManifestJson Manifest { get; }

        public static ManifestResolutionResult Available(ManifestJson manifest)
        {
            return new ManifestResolutionResult(ManifestResolutionStatus.Available, manifest);
        }

        public static ManifestResolutionResult NoUpdate()
        {
            return NoUpdateResult;
        }

        public static ManifestResolutionResult Failure()
        {
            return FailureResult;
        }
    }
}
