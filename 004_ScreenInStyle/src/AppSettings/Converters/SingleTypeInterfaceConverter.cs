/*
 * Lets a property typed as an interface be read as one fixed concrete class, and written with only
 * that class's own properties.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ScreenInStyle.AppSettings.Converters
{
    public class SingleTypeInterfaceConverter<Interface, Concrete> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Interface);

        public override object? ReadJson(
            JsonReader reader,
            Type objectType,
            object? existingValue,
            JsonSerializer serializer)
            => serializer.Deserialize<Concrete>(reader)!;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            IContractResolver? backup_resolver = serializer.ContractResolver;

            // The swapped resolver limits output to properties declared on Concrete. The previous
            // resolver is restored afterwards because the serializer is shared with the rest of
            // the document. The value's runtime type is not Interface, so CanConvert does not
            // route this call back here.
            serializer.ContractResolver = new StrictTypeContractResolver<Concrete>();

            serializer.Serialize(writer, value);

            serializer.ContractResolver = backup_resolver;
        }
    }
}
