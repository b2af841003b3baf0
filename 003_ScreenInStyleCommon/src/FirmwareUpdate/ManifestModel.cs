/*
 * Gives the Newtonsoft.Json object model for a firmware package manifest. The ManifestJson root
 * holds product data and a list of PackageEntry items. Each PackageEntry pairs a signature with
 * ApplicabilityCondition entries and a FirmwareInfo that lists per-device versions, the bin file
 * name, its byte size and its SHA-256 text. Properties marked Required.Always must be present and
 * non-null when reading, or deserialization throws JsonSerializationException. Property
 * initializers only supply defaults for objects built in code. A custom StringEnumConverter is
 * provided for reading the comparison enum as text only.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ScreenInStyleCommon.FirmwareUpdate
{
    /// <summary>
    ///     ApplicabilityCondition.comparison のみ文字列契約を保証するコンバーター
    /// </summary>
    public sealed class ApplicabilityComparisonConverter : StringEnumConverter
    {
        public ApplicabilityComparisonConverter()
        {
            // With integer values disallowed, an enum written as a number such as 1 fails to read
            // instead of being cast to whatever member has that value. Only member names are
            // accepted.
            AllowIntegerValues = false;
        }
    }

    /// <summary>
    /// ReleaseDate and Notes are the only optional properties here, and they stay null when absent.
    /// The code itself does not check the date format or the schema number.
    /// </summary>
    public class ManifestJson
    {
        /// <summary>
        /// スキーマ版数（1固定） 
        /// </summary>
        [JsonProperty("schemaVersion", Required = Required.Always)]
        public int SchemaVersion { get; set; }

        /// <summary>
        /// 製品コード
        /// </summary>
        [JsonProperty("productCode", Required = Required.Always)]
        public string ProductCode { get; set; } = "";

        /// <summary>
        /// リリース基準日（ISO 8601 の YYYY-MM-DD） 
        /// </summary>
        [JsonProperty("releaseDate")]
        public string ReleaseDate { get; set; }

        /// <summary>
        /// 備考（リリースノート要約・任意）
        /// </summary>
        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// パッケージ定義のリストデバイス群ごと1モデル 
        /// </summary>
        [JsonProperty("packages", Required = Required.Always)]
        public List<PackageEntry> Packages { get; set; } = [];

        /// <summary>
        /// 該当アプリケーションの同梱ファームウェア種別に応じたアプリ versionの下限（恒久提示する下限） 
        /// </summary>
        [JsonProperty("sisMinVersion", Required = Required.Always)]
        public string SisMinVersion { get; set; } = "";
    }
    
    /// <summary>
    /// An empty "applicability" array still satisfies Required.Always, because only a missing or
    /// null value is rejected. Such an entry deserializes with no conditions.
    /// </summary>
    public class PackageEntry
    {
        /// <summary>
        /// パッケージ署名値
        /// </summary>
        [JsonProperty("signature", Required = Required.Always)]
        public string Signature { get; set; } = "";

        /// <summary>
        /// ファームウェア適用条件のリスト（互換判定条件のリスト）
        /// </summary>
        [JsonProperty("applicability", Required = Required.Always)]
        public List<ApplicabilityCondition> Applicability { get; set; } = [];

        /// <summary>
        /// ファームウェア情報
        /// </summary>
        [JsonProperty("firmware", Required = Required.Always)]
        public FirmwareInfo Firmware { get; set; } = new();
    }

    /// <summary>
    /// Device and Version are uint, so a negative number or one above uint.MaxValue in the JSON
    /// fails to convert while reading.
    /// </summary>
    public class ApplicabilityCondition
    {
        /// <summary>
        /// 互換判定対象デバイス
        /// </summary>
        [JsonProperty("device", Required = Required.Always)]
        public uint Device { get; set; }

        /// <summary>
        /// 比較対象ファーム版数
        /// </summary>
        [JsonProperty("version", Required = Required.Always)]
        public uint Version { get; set; }

        /// <summary>
        /// 比較演算子
        /// </summary>
        [JsonProperty("comparison", Required = Required.Always)]
        public ApplicabilityComparison Comparison { get; set; }
    }

    /// <summary>
    /// Size is long, so the byte count can exceed the int range. Sha256 is kept as plain text, and
    /// neither its length nor its lowercase form is checked in this class.
    /// </summary>
    public class FirmwareInfo
    {
        /// <summary>
        /// 対象パッケージの版数類
        /// </summary>
        [JsonProperty("version", Required = Required.Always)]
        public List<DeviceVersionEntry> Version { get; set; } = [];

        /// <summary>
        /// ファームウェアbinファイル名（フォルダからの相対参照）
        /// </summary>
        [JsonProperty("file", Required = Required.Always)]
        public string File { get; set; } = "";

        /// <summary>
        /// バイナリサイズ（バイト）
        /// </summary>
        [JsonProperty("size", Required = Required.Always)]
        public long Size { get; set; }

        /// <summary>
        /// バイナリ SHA-256（小文字16進数）
        /// </summary>
        [JsonProperty("sha256", Required = Required.Always)]
        public string Sha256 { get; set; } = "";
    }
    
    /// <summary>
    /// Uses the same uint device and version pair as ApplicabilityCondition but has no comparison
    /// operator, so it records a version rather than testing one.
    /// </summary>
    public class DeviceVersionEntry
    {
        /// <summary>
        /// 対象デバイス
        /// </summary>
        [JsonProperty("device", Required = Required.Always)]
        public uint Device { get; set; }

        /// <summary>
        /// 対象パッケージの版数
        /// </summary>
        [JsonProperty("version", Required = Required.Always)]
        public uint Version { get; set; }
    }
}
