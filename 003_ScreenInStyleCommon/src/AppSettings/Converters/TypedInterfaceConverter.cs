using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ScreenInStyleCommon.AppSettings.Converters;

/// <summary>
/// Converter to cast a object from reader to a specific type.<br />
/// The type is determined by a field of the object.
/// </summary>
public abstract class TypedInterfaceConverter : JsonConverter
{
    /// <summary>
    /// Json key to determine the type.
    /// </summary>
    protected abstract string TypeKey { get; }

    /// <summary>
    /// Types that will be converted by this converter.
    /// </summary>
    protected abstract Type[] ConversionTypes { get; }

    protected abstract Type? GetType(string identifier);
    protected abstract string GetIdentifier(object obj);

    /// <summary>
    /// Writing must also pass through this converter so the type key is emitted and the object can
    /// be read back.
    /// </summary>
    public override bool CanWrite => true;

    public override bool CanConvert(Type objectType) =>
        ConversionTypes
        .Any(x => x == objectType);

    /// <summary>
    /// Reads the whole object first because the type key may appear anywhere among its properties.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null!;
        }

        var obj = JObject.Load(reader);
        if (!obj.TryGetValue(TypeKey, out var keyObj))
        {
            // Objects without the type key are rejected rather than read as the abstract target
            // type.
            throw new JsonReaderException("Type key not found.");
        }

        // A null key value leads to an unknown-type exception instead of a silent default.
        if (GetType(keyObj.Value<string>()!) is Type type)
        {
            // Deserializes into the concrete type; it must not be in ConversionTypes, or this
            // converter would be re-entered.
            return serializer.Deserialize(obj.CreateReader(), type)!;
        }

        throw new JsonReaderException($"Unknown type: {keyObj.Value<string>()}");
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        // The type key is placed first, e.g. {"$type":"1", ...}, so the written form stays
        // readable.
        var converted = JObject.FromObject(value, serializer);
        converted.AddFirst(new JProperty(TypeKey, GetIdentifier(value)));
        converted.WriteTo(writer);
    }
}
