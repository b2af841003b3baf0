/*
 * Mutable per-product scheduling data: next due time, failure count, retry time, jitter seconds
 * and manifest expiry.
 */
using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal class ProductRuntimeState
    {
        public DateTime NextDueAtUtc { get; set; }
        public int FailureCount { get; set; }
        public DateTime? NextRetryAtUtc { get; set; }
        public int JitterSeconds { get; set; }
        public DateTime? ManifestExpiresAtUtc { get; set; }
    }
}
