/*
 * Converts NuGet package versions to and from JSON strings for Newtonsoft.Json. Reading parses the
 * string token. Writing emits the version's string form.
 */
using Newtonsoft.Json;
using NuGet.Versioning;
using System;

namespace BradaRio.Shared.Api.Converters
{
    public class NugetVersionJsonConverter : JsonConverter<NuGetVersion>
    {
        public override NuGetVersion ReadJson(JsonReader reader, Type objectType, NuGetVersion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {

            // The token must be a JSON string or null, because any other token type fails this
            // cast.
            var value = (string)reader.Value;

            if (value != null)
            {
                return NuGetVersion.Parse(value);
            }

            // A JSON null has a null Value, so it reads as a null version.
            return null;
        }

        public override void WriteJson(JsonWriter writer, NuGetVersion value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
