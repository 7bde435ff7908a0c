using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.Common.Converters
{
    public class NullableDateTimeOffsetConverter : JsonConverter<DateTimeOffset?>
    {
        public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A null token or text that fails to parse both give null instead of an error.
            return reader.TokenType != JsonTokenType.Null && DateTimeOffset.TryParse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dateTime) ? dateTime : null;
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset? value, JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);

            // A null value is written as an empty string, not a JSON null; other values use the
            // round-trip format, which keeps fractional seconds and reads back on any culture.
            writer.WriteStringValue(value?.ToString("O", CultureInfo.InvariantCulture) ?? string.Empty);
        }
    }
}
