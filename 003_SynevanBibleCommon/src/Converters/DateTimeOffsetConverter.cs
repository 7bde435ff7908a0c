using System;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Synevan.Bible.Common.Converters
{
    public class DateTimeOffsetConverter : JsonConverter<DateTimeOffset>
    {
        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString();
            // A JSON null gives default(DateTimeOffset); text that will not parse throws
            // FormatException instead of returning default.
            return text != null ? DateTimeOffset.Parse(text) : default;
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);
            // Uses the current culture's format, so Read on a machine with another culture may
            // fail to parse it.
            writer.WriteStringValue(value.ToString());
        }
    }
}
