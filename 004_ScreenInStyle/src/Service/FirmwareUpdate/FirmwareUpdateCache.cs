using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ScreenInStyle.Models.Settings;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Caches each product's manifest in the state store and its EFW2 files in a local folder.
    /// On the update source, a product's files sit in a folder named by its product code:
    /// &lt;RootUri&gt;\&lt;productCode&gt;\manifest.json and the firmware files it names.
    /// </summary>
    internal class FirmwareUpdateCache : IFirmwareUpdateCache
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FirmwareUpdateCache));

        private const string ManifestFileName = "manifest.json";
        private static readonly TimeSpan ManifestReadTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan Efw2ReadTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// EFW2 files not used for this long are removed by CleanupExpiredCache.
        /// </summary>
        private static readonly TimeSpan Efw2Retention = TimeSpan.FromDays(30);

        private readonly IFirmwareUpdateStateStore _stateStore;
        private readonly IUpdateSourceFactory _sourceFactory;
        private readonly ISignatureVerifier _signatureVerifier;
        private readonly IClock _clock;
        private readonly CentrallyManagedFirmwareUpdateSettings _settings;
        private readonly Func<VersionNumber> _getAppVersion;
        private readonly string _cacheDirectory;
        private readonly object _lock = new object();

        public FirmwareUpdateCache(
            IFirmwareUpdateStateStore stateStore,
            IUpdateSourceFactory sourceFactory,
            ISignatureVerifier signatureVerifier,
            IClock clock,
            CentrallyManagedFirmwareUpdateSettings settings,
            Func<VersionNumber> getAppVersion,
            string cacheDirectory = null)
        {
            _stateStore = stateStore;
            _sourceFactory = sourceFactory;
            _signatureVerifier = signatureVerifier;
            _clock = clock;
            _settings = settings;
            _getAppVersion = getAppVersion;
            _cacheDirectory = cacheDirectory ?? GetDefaultCacheDirectory();
        }

        public async Task<ManifestResolutionResult> ResolveManifestAsync(string productCode, bool forceRefresh)
        {
            var now = _clock.UtcNow;
            var state = Load(productCode);

            // A cached answer is used until one check interval has passed since it was fetched;
            // with no interval (None) every call reads the source.
            if (!forceRefresh && state.ManifestFetchedAtUtc.HasValue
                && now < state.ManifestFetchedAtUtc.Value.Add(_settings.CheckInterval.ToTimeSpan()))
            {
                if (state.ManifestCacheStatus == ManifestCacheStatus.NoUpdate)
                {
                    return ManifestResolutionResult.NoUpdate();
                }

                if (state.ManifestCacheStatus == ManifestCacheStatus.Available)
                {
                    // Validated again, since the application version may have changed since.
                    var cached = ManifestValidator.ParseAndValidate(state.ManifestText, productCode, _getAppVersion(), _signatureVerifier);
                    if (cached != null)
                    {
                        return ManifestResolutionResult.Available(cached);
                    }
                }
            }

            var source = CreateSource();
            if (source == null)
            {
                return ManifestResolutionResult.Failure();
            }

            ReadTextResult read;
            using (var cancellation = new CancellationTokenSource(ManifestReadTimeout))
            {
                read = await source.ReadTextAsync(productCode + "/" + ManifestFileName, cancellation.Token);
            }

            if (read.Status == ReadStatus.NotFound)
            {
                Logger.Info($"No manifest for {productCode} on the update source.");
                SaveManifest(productCode, ManifestCacheStatus.NoUpdate, null, now);
                return ManifestResolutionResult.NoUpdate();
            }

            if (read.Status != ReadStatus.Ok)
            {
                Logger.Warn($"Manifest for {productCode} could not be read: {read.Status}");
                return ManifestResolutionResult.Failure();
            }

            var manifest = ManifestValidator.ParseAndValidate(read.Text, productCode, _getAppVersion(), _signatureVerifier);
            if (manifest == null)
            {
                return ManifestResolutionResult.Failure();
            }

            SaveManifest(productCode, ManifestCacheStatus.Available, read.Text, now);
            return ManifestResolutionResult.Available(manifest);
        }

        public async Task<string> EnsureEfw2CachedAsync(string productCode, PackageEntry package)
        {
            var fileName = package.Firmware.File;
            var localPath = Path.Combine(_cacheDirectory, productCode, fileName);

            var entry = Load(productCode).CachedEfw2Entries?.FirstOrDefault(e => e.FileName == fileName);
            if (entry != null && entry.Size == package.Firmware.Size && entry.Sha256 == package.Firmware.Sha256
                && File.Exists(localPath) && ComputeSha256(localPath) == package.Firmware.Sha256)
            {
                SaveEfw2Entry(productCode, entry with { LastAccessedAtUtc = _clock.UtcNow });
                return localPath;
            }

            var source = CreateSource();
            if (source == null)
            {
                return null;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            var tmpPath = localPath + ".tmp";
            try
            {
                using (var cancellation = new CancellationTokenSource(Efw2ReadTimeout))
                {
                    var read = await source.OpenReadAsync(productCode + "/" + fileName, cancellation.Token);
                    if (read.Status != ReadStatus.Ok)
                    {
                        Logger.Warn($"EFW2 file {fileName} of {productCode} could not be read: {read.Status}");
                        return null;
                    }

                    using (read.Stream)
                    using (var file = new FileStream(tmpPath, FileMode.Create, FileAccess.Write))
                    {
                        await read.Stream.CopyToAsync(file, cancellation.Token);
                    }
                }

                // The file is kept only when it is exactly the one the signed manifest describes.
                var size = new FileInfo(tmpPath).Length;
                var sha256 = ComputeSha256(tmpPath);
                if (size != package.Firmware.Size || sha256 != package.Firmware.Sha256)
                {
                    Logger.Warn($"EFW2 file {fileName} of {productCode} does not match the manifest: size={size}, sha256={sha256}");
                    File.Delete(tmpPath);
                    return null;
                }

                File.Move(tmpPath, localPath, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
            {
                Logger.Warn($"EFW2 file {fileName} of {productCode} could not be cached.", ex);
                File.Delete(tmpPath);
                return null;
            }

            SaveEfw2Entry(productCode, new CachedEfw2Entry(fileName, package.Firmware.Size, package.Firmware.Sha256, _clock.UtcNow));
            Logger.Info($"EFW2 file {fileName} of {productCode} is cached.");
            return localPath;
        }

        /// <summary>
        /// Removes EFW2 files unused for the retention period, and entries whose file is gone.
        /// </summary>
        public void CleanupExpiredCache()
        {
            var expiredBefore = _clock.UtcNow - Efw2Retention;
            lock (_lock)
            {
                foreach (var (productCode, state) in _stateStore.LoadAll())
                {
                    if (state.CachedEfw2Entries == null || state.CachedEfw2Entries.Count == 0)
                    {
                        continue;
                    }

                    var kept = new List<CachedEfw2Entry>();
                    foreach (var entry in state.CachedEfw2Entries)
                    {
                        var path = Path.Combine(_cacheDirectory, productCode, entry.FileName);
                        if (entry.LastAccessedAtUtc >= expiredBefore && File.Exists(path))
                        {
                            kept.Add(entry);
                            continue;
                        }

                        DeleteFile(path);
                    }

                    if (kept.Count != state.CachedEfw2Entries.Count)
                    {
                        _stateStore.Save(productCode, state with { CachedEfw2Entries = kept });
                    }
                }
            }
        }

        /// <summary>
        /// Drops every cached manifest and EFW2 file; check times and snoozes stay.
        /// </summary>
        public void InvalidateAllCache()
        {
            lock (_lock)
            {
                foreach (var (productCode, state) in _stateStore.LoadAll())
                {
                    foreach (var entry in state.CachedEfw2Entries ?? new List<CachedEfw2Entry>())
                    {
                        DeleteFile(Path.Combine(_cacheDirectory, productCode, entry.FileName));
                    }

                    _stateStore.Save(productCode, state with
                    {
                        ManifestCacheStatus = ManifestCacheStatus.None,
                        ManifestText = null,
                        ManifestFetchedAtUtc = null,
                        ManifestContentSha256 = null,
                        CachedEfw2Entries = new List<CachedEfw2Entry>(),
                    });
                }
            }
        }

        private IUpdateSource CreateSource()
        {
            try
            {
                return _sourceFactory.Create(_settings.RootUri);
            }
            catch (NotSupportedException ex)
            {
                Logger.Warn(ex.Message);
                return null;
            }
        }

        private ProductCheckState Load(string productCode)
        {
            lock (_lock)
            {
                return _stateStore.Load(productCode) ?? new ProductCheckState();
            }
        }

        private void SaveManifest(string productCode, ManifestCacheStatus status, string manifestText, DateTime fetchedAtUtc)
        {
            lock (_lock)
            {
                var state = _stateStore.Load(productCode) ?? new ProductCheckState();
                _stateStore.Save(productCode, state with
                {
                    ManifestCacheStatus = status,
                    ManifestText = manifestText,
                    ManifestFetchedAtUtc = fetchedAtUtc,
                    ManifestContentSha256 = manifestText == null ? null : ToLowerHex(SHA256.HashData(Encoding.UTF8.GetBytes(manifestText))),
                });
            }
        }

        private void SaveEfw2Entry(string productCode, CachedEfw2Entry entry)
        {
            lock (_lock)
            {
                var state = _stateStore.Load(productCode) ?? new ProductCheckState();
                var entries = (state.CachedEfw2Entries ?? new List<CachedEfw2Entry>())
                    .Where(e => e.FileName != entry.FileName)
                    .Append(entry)
                    .ToList();
                _stateStore.Save(productCode, state with { CachedEfw2Entries = entries });
            }
        }

        private static string ComputeSha256(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return ToLowerHex(SHA256.HashData(stream));
            }
        }

        /// <summary>
        /// Same form as firmware.sha256 in the manifest: lowercase hex.
        /// </summary>
        private static string ToLowerHex(byte[] hash)
        {
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        private static void DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Logger.Warn($"Cached file could not be deleted: {path}", ex);
            }
        }

        /// <summary>
        /// Machine-wide, beside the state file.
        /// </summary>
        private static string GetDefaultCacheDirectory()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "EVSATOR",
                "Screen InStyle",
                "FirmwareCache");
        }
    }
}
