/*
 * Turns manifest JSON into a ManifestJson only if it passes a fixed sequence of checks, returning
 * null and logging at the first failure. Checks on the whole manifest run first: schema version,
 * product code, minimum version against the running one, and non-empty packages. Each package is
 * then checked, with signature verification last. Every rejection is logged, and the only one
 * logged at Info level is a running version below the manifest's minimum.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ScreenInStyleCommon.FirmwareUpdate;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    internal static class ManifestValidator
    {
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(typeof(ManifestValidator));

        public static ManifestJson ParseAndValidate(
            string json,
            string expectedProductCode,
            VersionNumber currentSisVersion,
            ISignatureVerifier signatureVerifier)
        {
            ManifestJson manifest;
            VersionNumber sisMinVersion;

            // 1. Parse JSON
            try
            {
                // A null result, such as from JSON text "null", is turned into a
                // JsonSerializationException so the same catch handles it; exceptions that are not
                // JsonException are not caught here.
                manifest = JsonConvert.DeserializeObject<ManifestJson>(json)
                    ?? throw new JsonSerializationException("Deserialized manifest is null.");
            }
            catch (JsonException ex)
            {
                Logger.Warn($"Manifest JSON parse error: reason=ManifestParseError, message={ex.Message}");
                return null;
            }

            // 2. Validate schemaVersion
            if (manifest.SchemaVersion != 1)
            {
                Logger.Warn($"Unsupported schemaVersion: reason=ManifestSchemaError, value={manifest.SchemaVersion}");
                return null;
            }

            // 3. Validate productCode
            if (!string.Equals(manifest.ProductCode, expectedProductCode, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Warn($"ProductCode mismatch: reason=ManifestProductCodeMismatch, expected={expectedProductCode}, actual={manifest.ProductCode}");
                return null;
            }

            // 4. Validate sisMinVersion format
            if (!TryParseVersionNumber(manifest.SisMinVersion, out sisMinVersion))
            {
                Logger.Warn($"sisMinVersion has invalid format: reason=ManifestSisMinVersionInvalid, value={manifest.SisMinVersion}");
                return null;
            }

            // 5. Check SIS version
            if (currentSisVersion.CompareTo(sisMinVersion) < 0)
            {
                Logger.Info($"SIS version {currentSisVersion} is below sisMinVersion {manifest.SisMinVersion}. Skipping.");
                return null;
            }

            // 6. Validate packages presence
            if (manifest.Packages.Count == 0)
            {
                Logger.Warn("Manifest has no packages. reason=ManifestSchemaError");
                return null;
            }

            // One bad package rejects the whole manifest, not just that package.
            foreach (var package in manifest.Packages)
            {
                // 7. Validate applicability
                if (!ValidateApplicability(package))
                {
                    return null;
                }

                // 8. Validate firmware.version devices
                if (!ValidateFirmware(package))
                {
                    return null;
                }

                // 9. Validate firmware.file for path traversal
                if (!ValidateFirmwareFile(package.Firmware.File))
                {
                    return null;
                }

                // 10. Verify signature
                if (!signatureVerifier.Verify(manifest, package))
                {
                    Logger.Warn($"Signature verification failed for package with file: {package.Firmware.File}. reason=SignatureVerificationFailed");
                    return null;
                }
            }

            return manifest;
        }

        private static bool ValidateApplicability(PackageEntry package)
        {
            // Only null entries are rejected; the content of each condition is not inspected here.
            foreach (var condition in package.Applicability)
            {
                if (condition is null)
                {
                    Logger.Warn("applicability contains null item.");
                    return false;
                }
            }

            return true;
        }

        private static bool ValidateFirmware(PackageEntry package)
        {
            // Holds the device ids seen so far; HashSet.Add returns false on a repeat. Example:
            // devices 1, 2, 1 fail at the third entry.
            var devices = new System.Collections.Generic.HashSet<uint>();
            foreach (var dv in package.Firmware.Version)
            {
                if (dv is null)
                {
                    Logger.Warn("firmware.version contains null item.");
                    return false;
                }

                if (!devices.Add(dv.Device))
                {
                    Logger.Warn($"Duplicate firmware.version device detected: {dv.Device}");
                    return false;
                }
            }

            return true;
        }

        private static bool TryParseVersionNumber(string versionText, out VersionNumber version)
        {
            version = default;

            if (string.IsNullOrWhiteSpace(versionText))
            {
                return false;
            }

            var parts = versionText.Split('.');
            if (parts.Length < 1 || parts.Length > 4)
            {
                return false;
            }

            var components = new int[4];
            for (var i = 0; i < parts.Length; i++)
            {
                // NumberStyles.None rejects signs, spaces and group separators, so "-1", " 1" and
                // "1,0" fail. Empty parts, as in "1..2", also fail, and values above int.MaxValue
                // make TryParse return false.
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out components[i]))
                {
                    return false;
                }
            }

            version = new VersionNumber(components[0], components[1], components[2], components[3]);
            return true;
        }

        private static bool ValidateFirmwareFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                Logger.Warn("firmware.file is empty.");
                return false;
            }

            // Both separator kinds are rejected on any platform, so only a bare file name gets
            // through.
            if (file.Contains('/') || file.Contains('\\'))
            {
                Logger.Warn($"firmware.file contains path separator: {file}");
                return false;
            }

            // This also rejects names that merely contain two dots, such as "fw..bin".
            if (file.Contains(".."))
            {
                Logger.Warn($"firmware.file contains '..': {file}");
                return false;
            }

            // With separators already excluded, this mainly catches drive-relative forms such as
            // "C:fw.bin" on Windows.
            if (Path.IsPathRooted(file))
            {
                Logger.Warn($"firmware.file is an absolute path: {file}");
                return false;
            }

            return true;
        }
    }
}
