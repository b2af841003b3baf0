using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenInStyle.Common.Layout;

namespace ScreenInStyle.Models.Common
{
    /// <summary>
    /// A screen layout (Slicer preset or custom layout). Stored in JSON with its "type".
    /// </summary>
    [JsonConverter(typeof(LayoutConverter))]
    public interface ILayout
    {
        [JsonProperty("id")]
        string Id { get; }

        [JsonProperty("type")]
        string Type { get; }

        Regions GetRegions(Rectangle region);
    }

    /// <summary>
    /// Picks the layout class from the "type" property while reading; objects are written as they are.
    /// </summary>
    public class LayoutConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ILayout);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject obj = JObject.Load(reader);
            string type = obj.Value<string>("type");
            if (type == "grid")
            {
                GridLayout res = new GridLayout();
                serializer.Populate(obj.CreateReader(), res);
                return res;
            }
            throw new JsonReaderException("Unknown type: " + type);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
