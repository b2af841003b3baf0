/*
 * Record of one cached file: its name, byte size, SHA-256 hash and last access time in UTC.
 */
using System;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal record CachedEfw2Entry(
        string FileName,
        long Size,
        string Sha256,
        DateTime LastAccessedAtUtc);
}
