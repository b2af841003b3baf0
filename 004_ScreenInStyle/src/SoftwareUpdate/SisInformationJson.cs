/*
 * Describes the update-information JSON for Newtonsoft.Json. The top level has "en" and "ja"
 * string maps and an "update_info" list. Each entry pairs a target (OS, architecture list, min/max
 * version range) with a package (version, URL map, SHA-256 string, description map). Version
 * fields are read through VersionNumberConverter. Maps, lists and strings default to empty, so a
 * missing key yields an empty value, while the architecture list, version range and its bounds
 * stay null when absent.
 */
using Newtonsoft.Json;
using ScreenInStyle.SystemUtils;

namespace ScreenInStyle.SoftwareUpdate;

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
    public List<string>? Architecures { get; set; }

    [JsonProperty("version")]
    public VersionRange? VersionRange { get; set; }
}

public class VersionRange
{
    [JsonProperty("min")]
    [JsonConverter(typeof(VersionNumberConverter))]
    public VersionNumber? MinVersion { get; set; }

    [JsonProperty("max")]
    [JsonConverter(typeof(VersionNumberConverter))]
    public VersionNumber? MaxVersion { get; set; }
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
