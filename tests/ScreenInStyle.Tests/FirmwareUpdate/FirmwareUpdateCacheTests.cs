using ScreenInStyle.Service.FirmwareUpdate;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Tests.FirmwareUpdate;

public class FirmwareUpdateCacheTests
{
    [Fact]
    public async Task CheckFindsSignedManifestAndCachesFirmwareFromLocalFolder()
    {
        using var folder = new UpdateFolder();
        folder.Publish(folder.NewManifest());
        var cache = folder.NewCache();

        var result = await cache.ResolveManifestAsync(UpdateFolder.Product, forceRefresh: true);
        Assert.Equal(ManifestResolutionStatus.Available, result.Status);

        var monitorVersions = new Dictionary<uint, uint> { [1] = 5 };
        var package = ApplicabilityMatcher.SelectPackage(result.Manifest, monitorVersions);
        Assert.True(ApplicabilityMatcher.IsUpdateNeeded(package, monitorVersions));

        var path = await cache.EnsureEfw2CachedAsync(UpdateFolder.Product, package);
        Assert.Equal(UpdateFolder.Firmware, File.ReadAllBytes(path));
        var stored = new FirmwareUpdateStateStore(folder.StateFile).Load(UpdateFolder.Product);
        Assert.Equal(ManifestCacheStatus.Available, stored.ManifestCacheStatus);
        Assert.Equal("fw.efw2", Assert.Single(stored.CachedEfw2Entries).FileName);
    }

    [Fact]
    public async Task RootThatIsNoUncShareFails()
    {
        using var folder = new UpdateFolder();
        folder.Publish(folder.NewManifest());

        var result = await folder.NewCache(new UpdateSourceFactory()).ResolveManifestAsync(UpdateFolder.Product, forceRefresh: true);

        Assert.Equal(ManifestResolutionStatus.Failure, result.Status);
    }

    // The stored manifest answers until one check interval has passed or a refresh is forced.
    [Theory]
    [InlineData(23, false, true)]
    [InlineData(23, true, false)]
    [InlineData(25, false, false)]
    public async Task CachedManifestLastsOneInterval(int hoursLater, bool forceRefresh, bool fromCache)
    {
        using var folder = new UpdateFolder();
        folder.Publish(folder.NewManifest());
        var cache = folder.NewCache();
        await cache.ResolveManifestAsync(UpdateFolder.Product, forceRefresh: false);
        File.Delete(Path.Combine(folder.SourceDir, "manifest.json"));
        folder.Clock.UtcNow = folder.Clock.UtcNow.AddHours(hoursLater);

        var result = await cache.ResolveManifestAsync(UpdateFolder.Product, forceRefresh);

        Assert.Equal(fromCache ? ManifestResolutionStatus.Available : ManifestResolutionStatus.NoUpdate, result.Status);
    }

    [Fact]
    public async Task FirmwareFileNotMatchingManifestIsNotCached()
    {
        using var folder = new UpdateFolder();
        var package = folder.NewManifest().Packages[0];
        File.WriteAllBytes(Path.Combine(folder.SourceDir, "fw.efw2"), new byte[] { 9, 9, 9, 9, 9, 9, 9, 9 });

        var path = await folder.NewCache().EnsureEfw2CachedAsync(UpdateFolder.Product, package);

        Assert.Null(path);
        Assert.Empty(Directory.GetFiles(Path.Combine(folder.CacheDir, UpdateFolder.Product)));
    }

    [Fact]
    public async Task CachedFirmwareOutlivesSourceUntilInvalidated()
    {
        using var folder = new UpdateFolder();
        var package = folder.NewManifest().Packages[0];
        var cache = folder.NewCache();
        await cache.EnsureEfw2CachedAsync(UpdateFolder.Product, package);
        File.Delete(Path.Combine(folder.SourceDir, "fw.efw2"));

        Assert.NotNull(await cache.EnsureEfw2CachedAsync(UpdateFolder.Product, package));

        cache.InvalidateAllCache();
        Assert.Null(await cache.EnsureEfw2CachedAsync(UpdateFolder.Product, package));
    }

    [Theory]
    [InlineData(29, true)]
    [InlineData(31, false)]
    public async Task CleanupRemovesFirmwareUnusedFor30Days(int daysLater, bool kept)
    {
        using var folder = new UpdateFolder();
        var cache = folder.NewCache();
        var path = await cache.EnsureEfw2CachedAsync(UpdateFolder.Product, folder.NewManifest().Packages[0]);
        folder.Clock.UtcNow = folder.Clock.UtcNow.AddDays(daysLater);

        cache.CleanupExpiredCache();

        Assert.Equal(kept, File.Exists(path));
        Assert.Equal(kept ? 1 : 0, new FirmwareUpdateStateStore(folder.StateFile).Load(UpdateFolder.Product).CachedEfw2Entries.Count);
    }
}
