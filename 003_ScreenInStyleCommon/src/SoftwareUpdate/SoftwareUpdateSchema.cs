/*
 * Maps the update-information JSON onto objects through Newtonsoft attributes. The root holds
 * per-language URL dictionaries under "en" and "ja" and a list of update entries. Each entry pairs
 * a target (OS, optional architectures, optional min/max version range) with a package (version,
 * URLs, SHA-256 text, localized descriptions). Every version field is read and written through
 * VersionNumberConverter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ScreenInStyleCommon.SystemUtils;

namespace ScreenInStyleCommon.SoftwareUpdate;

public class SisInformationJson
{
    [JsonProperty("en")]
    public Dictionary<string, string> EnglishWindowsTipsUrl { get; set; } = new();

    [JsonProperty("ja")]
    public Dictionary<string, string> JapaneseWindowsTipsUrl { get; set; } = new();

    [JsonProperty("update_info")]
    public List<UpdateInfo> UpdateInfo { get; set; } = new();
}

public class UpdateInfo
{
    [JsonProperty("target")]
    public TargetInfo Target { get; set; } = new();

    [JsonProperty("package")]
    public PackageInfo PackageInfo { get; set; } = new();
}

public class TargetInfo
{
    [JsonProperty("os")]
    public string OS { get; set; } = "";

    [JsonProperty("arch")]
    public List<string>? Architecures { get; set; } = null;

    /// <summary>
    /// Null when "version" is absent; each bound inside may also be null on its own.
    /// </summary>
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
    [JsonProperty("version")]
    [JsonConverter(typeof(VersionNumberConverter))]
    public VersionNumber PackageVersion { get; set; }

    [JsonProperty("urls")]
    public Dictionary<string, string> PackageUrls { get; set; } = new();


    [JsonProperty("sha256")]
    public string Sha256 { get; set; } = "";

    [JsonProperty("description")]
    public Dictionary<string, string> Description { get; set; } = new();
}

internal class VersionNumberConverter : JsonConverter
{
    /// <summary>
    /// Matches only the exact VersionNumber type, not subclasses.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(VersionNumber);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A string token such as "1.2.3" is handed unchanged to the VersionNumber constructor,
        // which does all the parsing.
        if (reader.TokenType == JsonToken.String)
        {
            string? version_str = reader.Value as string;
            return new VersionNumber(version_str!);
        }

        // Explicit null or undefined yields null, which is why both VersionRange bounds are
        // nullable.
        if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined)
        {
            return null;
        }

        // Any other token, such as a bare number 1.2 or an object, throws and aborts
        // deserialization of the whole document.
        throw new JsonSerializationException("Unexpected token type.");
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // Writes the string form, so ReadJson reads it back through its string branch.
        if (value is VersionNumber version)
        {
            writer.WriteValue(version.ToString());
        }
    }
}
