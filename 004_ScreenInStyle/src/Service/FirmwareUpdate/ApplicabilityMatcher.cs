using System;
using System.Collections.Generic;
using System.Linq;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// Matches a monitor's device versions (device id to version) against manifest packages.
    /// </summary>
    internal static class ApplicabilityMatcher
    {
        /// <summary>
        /// Returns the first package, in manifest order, whose every applicability condition holds
        /// for the monitor; null when none does. A condition on a device the monitor lacks fails.
        /// </summary>
        public static PackageEntry SelectPackage(ManifestJson manifest, IReadOnlyDictionary<uint, uint> deviceVersions)
        {
            return manifest.Packages.FirstOrDefault(package =>
                package.Applicability.All(condition => IsSatisfied(condition, deviceVersions)));
        }

        /// <summary>
        /// True when any device of the monitor listed in firmware.version is not yet at the
        /// package's version for it.
        /// </summary>
        public static bool IsUpdateNeeded(PackageEntry package, IReadOnlyDictionary<uint, uint> deviceVersions)
        {
            return package.Firmware.Version.Any(entry =>
                deviceVersions.TryGetValue(entry.Device, out var current) && current != entry.Version);
        }

        private static bool IsSatisfied(ApplicabilityCondition condition, IReadOnlyDictionary<uint, uint> deviceVersions)
        {
            if (!deviceVersions.TryGetValue(condition.Device, out var current))
            {
                return false;
            }

            // The device's current version is the left operand: Le means current <= Version.
            return condition.Comparison switch
            {
                ApplicabilityComparison.Equal => current == condition.Version,
                ApplicabilityComparison.NotEqual => current != condition.Version,
                ApplicabilityComparison.LessThanOrEqual => current <= condition.Version,
                ApplicabilityComparison.LessThan => current < condition.Version,
                ApplicabilityComparison.GreaterThanOrEqual => current >= condition.Version,
                ApplicabilityComparison.GreaterThan => current > condition.Version,
                _ => throw new ArgumentOutOfRangeException(nameof(condition), condition.Comparison, null),
            };
        }
    }
}
