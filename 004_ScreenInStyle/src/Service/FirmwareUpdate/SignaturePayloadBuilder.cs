/*
 * Builds the exact text that a firmware package signature covers, from the manifest's product
 * fields and one package entry. Build writes a fixed context line, then key=value lines in a fixed
 * order, with a count line before each indexed list, each line ended by a single \n.
 * BuildUtf8Bytes turns that text into UTF-8 bytes. Any change to field order, key spelling or
 * value formatting changes the bytes and so changes what a signature must match.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using ScreenInStyleCommon.FirmwareUpdate;

namespace ScreenInStyle.Service.FirmwareUpdate
{
    /// <summary>
    /// 制品パッケージの署名対象ペイロードを正規化して構築する静的ビルダー
    /// </summary>
    internal static class SignaturePayloadBuilder
    {
        /// <summary>
        /// Written as the first line, so the payload is tied to this format tag.
        /// </summary>
        private const string SignatureContext = "SIS-FWU-PKG-SIG-V1";

        public static string Build(ManifestJson manifest, PackageEntry package)
        {
            var builder = new StringBuilder();

            AppendLine(builder, SignatureContext);
            AppendLine(builder, $"productCode={ToJsonString(manifest.ProductCode)}");
            AppendLine(builder, $"sisMinVersion={ToJsonString(manifest.SisMinVersion)}");
            // The count goes before the entries, so adding or dropping an entry changes the
            // payload before any indexed line differs.
            AppendLine(builder, $"applicability.count={package.Applicability.Count}");

            for (int i = 0; i < package.Applicability.Count; i++)
            {
                var condition = package.Applicability[i];
                AppendLine(builder, $"applicability[{i}].device={condition.Device}");
                AppendLine(builder, $"applicability[{i}].version={condition.Version}");
                AppendLine(builder, $"applicability[{i}].comparison={ToComparisonToken(condition.Comparison)}");
            }

            AppendLine(builder, $"firmware.version.count={package.Firmware.Version.Count}");

            for (int i = 0; i < package.Firmware.Version.Count; i++)
            {
                var versionEntry = package.Firmware.Version[i];
                AppendLine(builder, $"firmware.version[{i}].device={versionEntry.Device}");
                AppendLine(builder, $"firmware.version[{i}].version={versionEntry.Version}");
            }

            // String fields go through ToJsonString, so they appear quoted and escaped: a file
            // named a.bin becomes firmware.file="a.bin", and an embedded newline is written as \n
            // inside the quotes rather than starting a new line.
            AppendLine(builder, $"firmware.file={ToJsonString(package.Firmware.File)}");
            AppendLine(builder, $"firmware.size={package.Firmware.Size}");
            AppendLine(builder, $"firmware.sha256={ToJsonString(package.Firmware.Sha256)}");

            return builder.ToString();
        }

        public static byte[] BuildUtf8Bytes(ManifestJson manifest, PackageEntry package)
        {
            return Encoding.UTF8.GetBytes(Build(manifest, package));
        }

        private static void AppendLine(StringBuilder builder, string value)
        {
            builder.Append(value);
            // Always a bare \n rather than Environment.NewLine, so the line ends do not depend on
            // the platform.
            builder.Append('\n');
        }

        private static string ToJsonString(string value)
        {
            return JsonConvert.ToString(value) ?? "\"\"";
        }

        /// <summary>
        /// Maps each comparison to a fixed two-letter token; an undefined enum value throws, so no
        /// payload is built for it.
        /// </summary>
        private static string ToComparisonToken(ApplicabilityComparison comparison)
        {
            return comparison switch
            {
                ApplicabilityComparison.Equal => "eq",
                ApplicabilityComparison.NotEqual => "ne",
                ApplicabilityComparison.LessThanOrEqual => "le",
                ApplicabilityComparison.LessThan => "lt",
                ApplicabilityComparison.GreaterThanOrEqual => "ge",
                ApplicabilityComparison.GreaterThan => "gt",
                _ => throw new ArgumentOutOfRangeException(nameof(comparison), comparison, null),
            };
        }
    }
}
