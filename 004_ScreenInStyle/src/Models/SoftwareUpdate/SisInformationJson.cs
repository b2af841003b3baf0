/*
 * Describes the update-information JSON read through Newtonsoft.Json: two language-keyed string
 * dictionaries and a list of update entries. Each entry pairs a target (OS, architectures, version
 * range) with a package (version, URLs, SHA-256, descriptions). Version strings become
 * VersionNumber objects through VersionNumberConverter, attached to each version property by
 * attribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenInStyle.Models.SystemHelpers;

namespace ScreenInStyle.Models.SoftwareUpdate
{
    public class SisInformationJson
    {
        [JsonProperty("en")]
        public Dictionary<string, string> EnglishWindowsTipsUrl { get; set; } = new Dictionary<string, string>();

        [JsonProperty("ja")]
        public Dictionary<string, string> JapaneseWindowsTipsUrl { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Starts empty, so a document without this key yields an empty list rather than null.
        /// </summary>
        [JsonProperty("update_info")]
        public List<UpdateInfo> UpdateInfo { get; set; } = new List<UpdateInfo>();
    }

    public class UpdateInfo
    {
        [JsonProperty("target")]
        public TargetInfo Target { get; set; } = new TargetInfo();

        [JsonProperty("package")]
        public PackageInfo PackageInfo { get; set; } = new PackageInfo();
    }

    public class TargetInfo
    {
        [JsonProperty("os")]
        public string OS { get; set; } = "";

        /// <summary>
        /// Null when the key is absent, unlike the collections, which default to empty.
        /// </summary>
        [JsonProperty("arch")]
        public List<string>? Architecures { get; set; } = null;

        [JsonProperty("version")]
        public VersionRange? VersionRange { get; set; } = null;
    }

    public class VersionRange
    {
        [JsonProperty("min")]
        [JsonConverter(typeof(VersionNumberConverter))]
        public VersionNumber? MinVersion { get; set; } = null;
        
        [JsonProperty("max")]
        [JsonConverter(typeof(VersionNumberConverter))]
        public VersionNumber? MaxVersion { get; set; } = null;
    }

    public class PackageInfo
    {
        /// <summary>
        /// Has no initializer, so a missing key leaves the type's default value.
        /// </summary>
        [JsonProperty("version")]
        [JsonConverter(typeof(VersionNumberConverter))]
        public VersionNumber PackageVersion { get; set; }

        [JsonProperty("urls")]
        public Dictionary<string, string> PackageUrls { get; set; } = new Dictionary<string, string>();

        [JsonProperty("sha256")]
        public string Sha256 { get; set; } = "";

        [JsonProperty("description")]
        public Dictionary<string, string> Description { get; set; } = new Dictionary<string, string>();
    }

    internal class VersionNumberConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matches the exact VersionNumber type only, not derived types.
            return objectType == typeof(VersionNumber);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // The whole string, for example "1.2.3", goes unchanged to the VersionNumber
            // constructor.
            if (reader.TokenType == JsonToken.String)
            {
                return new VersionNumber((string)reader.Value!);
            }
            else if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined) {
                return null;
            }
            // Numbers, objects and any other token types fail deserialization instead of being
            // coerced.
            throw new JsonSerializationException("Unexpected token type.");
        }

        override public void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // Writes the ToString form; null or any non-VersionNumber value writes nothing.
            if (value is VersionNumber versionNumber)
            {
                writer.WriteValue(versionNumber.ToString());
            }
        }
    }
}
