using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;

namespace ScreenInStyle.Models.PbyPPinP
{
    /// <summary>
    /// JSON fields of a PbyP/PinP layout preset.
    /// </summary>
    public interface IPbyPPinPLayout
    {
        [JsonProperty("id")]
        string Id { get; }

        [JsonProperty("group")]
        Dictionary<string, string> Groups { get; }

        [JsonProperty("name")]
        Dictionary<string, string> Names { get; }

        [JsonProperty("displayMode")]
        uint DisplayMode { get; }

        [JsonProperty("layout")]
        uint Layout { get; }

        [JsonProperty("pinpWindowPos")]
        uint? PinPWindowPos { get; }
    }

    /// <summary>
    /// A PbyP/PinP (multi-window) layout preset from the capability data: the monitor's display
    /// mode and layout values and the regions of its windows.
    /// </summary>
    [JsonConverter(typeof(PbyPPinPLayoutConverter))]
    public abstract class PbyPPinPLayout : IPbyPPinPLayout
    {
        [JsonProperty("id")]
        public string Id { get; protected set; } = string.Empty;

        [JsonProperty("group")]
        public Dictionary<string, string> Groups { get; protected set; } = new Dictionary<string, string>();

        [JsonProperty("name")]
        public Dictionary<string, string> Names { get; protected set; } = new Dictionary<string, string>();

        [JsonProperty("displayMode")]
        public uint DisplayMode { get; protected set; }

        [JsonProperty("layout")]
        public uint Layout { get; protected set; }

        [JsonProperty("pinpWindowPos")]
        public uint? PinPWindowPos { get; protected set; }

        public abstract string Type { get; }

        public abstract Regions GetRegions(Rectangle rootRegion);

        public abstract Regions GetEditRegions(Rectangle rootRegion);

        public abstract bool IsValid();

        public abstract string GenerateJson();
    }
}
