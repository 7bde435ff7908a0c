/*
 * Converts DateTimeOffset values to and from JSON strings. It reads with invariant-culture parsing
 * and writes in the round-trip "O" format.
 */
using System;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Synevan.Bible.Common.Converters
{
    public class DateTimeOffsetConverter : JsonConverter<DateTimeOffset>
    {
        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString();
            // When GetString returns null, the result is default, which is midnight of year one at
            // offset zero. Text that does not parse makes Parse throw a FormatException.
            return text != null ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture) : default;
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        {
            ArgumentNullException.ThrowIfNull(writer);
            // The round-trip format keeps fractional seconds and the offset, and reads back on any
            // culture.
            writer.WriteStringValue(value.ToString("O", CultureInfo.InvariantCulture));
        }
    }
}
