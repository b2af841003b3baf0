/*
 * Per-product state that the state store saves as JSON: the last check time, the cached manifest
 * text with its hash and fetch time, a snooze deadline and the cached file entries.
 */
using System;
using System.Collections.Generic;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal record ProductCheckState
    {
        public DateTime? LastCheckAtUtc { get; init; }
        public ManifestCacheStatus ManifestCacheStatus { get; init; }
        public string ManifestText { get; init; }
        public DateTime? ManifestFetchedAtUtc { get; init; }
        public string ManifestContentSha256 { get; init; }
        public DateTime? SnoozeUntilUtc { get; init; }
        public List<CachedEfw2Entry> CachedEfw2Entries { get; init; }
    }
}
