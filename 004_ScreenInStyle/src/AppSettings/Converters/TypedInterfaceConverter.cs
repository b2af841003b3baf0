/*
 * Base for JSON converters that store a polymorphic value as an object with an extra type key,
 * then rebuild the concrete class from that key when reading. Subclasses supply the key name, the
 * declared types they handle, and the mapping in both directions between identifiers and concrete
 * types.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScreenInStyle.AppSettings.Converters
{
    public abstract class TypedInterfaceConverter : JsonConverter
    {
        public override bool CanWrite => true;

        protected abstract string TypeKey { get; }
        protected abstract Type[] ConversionTypes { get; }

        /// <summary>
        /// Only an exact type match counts. The concrete classes produced below are therefore
        /// handled by the serializer's default logic instead of recursing into this converter.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            ConversionTypes.Any(x => x == objectType);

        public override object ReadJson(JsonReader reader, Type objectType,
            object? existingValue, JsonSerializer serializer)
        {
            // The value must be a JSON object or null, which WriteJson writes for a null value. A
            // missing key or an unmapped identifier throws, which fails the whole deserialization
            // rather than only this entry.
            if (reader.TokenType == JsonToken.Null)
                return null!;

            var jo = JObject.Load(reader);
            if (!jo.TryGetValue(TypeKey, out var type_name))
                throw new JsonReaderException("Type key not found.");

            var type = GetType(type_name.Value<string>()!);
            if (type != null)
                return serializer.Deserialize(jo.CreateReader(), type)!;

            throw new JsonReaderException($"Unknown type: {type_name.Value<string>()}");
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value != null)
            {
                var jo = JObject.FromObject(value, serializer);
                // AddFirst puts the key before the data, e.g. {"$type":"ColorMode", ...} for a
                // HotkeyActionColorMode.
                jo.AddFirst(new JProperty(TypeKey, GetIdentifier(value)));
                jo.WriteTo(writer);
            }
            else
            {
                writer.WriteNull();
            }
        }

        protected abstract Type? GetType(string identifier);
        protected abstract string GetIdentifier(object obj);
    }
}
