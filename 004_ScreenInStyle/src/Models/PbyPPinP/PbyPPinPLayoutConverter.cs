/*
 * Reads a JSON object as an IPbyPPinPLayout by looking at its "type" field. "grid" produces a
 * GridLayout and "canvas" produces a CanvasLayout, and the serializer fills either one from the
 * same object. A missing or unknown type throws JsonReaderException, and writing is disabled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ScreenInStyle.Models.PbyPPinP
{
    public class PbyPPinPLayoutConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Matches the interface type exactly, so properties declared as a concrete layout
            // class do not go through this converter.
            return objectType == typeof(IPbyPPinPLayout);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Loading a JObject first lets the type field be read wherever it appears.
            // CreateReader then replays the whole object for Populate.
            JObject obj = JObject.Load(reader);
            if (!obj.TryGetValue("type", out JToken token))
            {
                throw new JsonReaderException("Type not found");
            }
            string type = token.Value<string>();
            // The comparison is case-sensitive, so "Grid" falls through to the unknown-type error.
            if (type == "grid")
            {
                GridLayout res = new GridLayout();
                serializer.Populate(obj.CreateReader(), res);
                return res;
            }
            else if (type == "canvas")
            {
                CanvasLayout res = new CanvasLayout();
                serializer.Populate(obj.CreateReader(), res);
                return res;
            }
            else
            {
                throw new JsonReaderException("Unknown type: " + type);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
