/*
 * Converts NuGet version ranges to and from JSON strings for Newtonsoft.Json, parsing on read and
 * emitting the range's string form on write.
 */
using Newtonsoft.Json;
using NuGet.Versioning;
using System;

namespace BradaRio.Shared.Api.Converters
{
    public class VersionRangeJsonConverter : JsonConverter<VersionRange>
    {
        public override VersionRange ReadJson(JsonReader reader, Type objectType, VersionRange existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = (string)reader.Value;

            // A JSON null gives a null range; any other string goes to VersionRange.Parse.
            return value != null ? VersionRange.Parse(value) : null;
        }

        public override void WriteJson(JsonWriter writer, VersionRange value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
