using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.Common.Converters
{
    public class NullableDateTimeOffsetConverter : JsonConverter<DateTimeOffset?>
    {
        public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A null token or text that fails to parse both give null instead of an error.
            return reader.TokenType != JsonTokenType.Null && DateTimeOffset.TryParse(reader.GetString(), out DateTimeOffset dateTime) ? dateTime : null;
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);

            // A null value is written as an empty string, not a JSON null, and values use the
            // current culture's format.
            writer.WriteStringValue(value.ToString());
        }
    }
}
