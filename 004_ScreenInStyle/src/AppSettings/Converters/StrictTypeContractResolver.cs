/*
 * Contract resolver that writes a property only when it is declared directly on T. Members added
 * by subclasses or inherited from base classes are skipped.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ScreenInStyle.AppSettings.Converters
{
    internal class StrictTypeContractResolver<T> : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(
            MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.ShouldSerialize = _ => property.DeclaringType == typeof(T);
            return property;
        }
    }
}
