using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using ScreenInStyle.Common.Layout;

namespace ScreenInStyle.Models.Common
{
    /// <summary>
    /// Base of the Slicer layouts: an id and a name per language.
    /// </summary>
    public abstract class GeneralLayout : ILayout
    {
        [JsonProperty("id")]
        public string Id { get; protected set; } = string.Empty;

        [JsonProperty("name")]
        public Dictionary<string, string> Names { get; protected set; } = new Dictionary<string, string>();

        public abstract string Type { get; }

        public abstract Regions GetRegions(Rectangle region);

        public abstract bool IsValid();

        public abstract string GenerateJson();
    }
}
