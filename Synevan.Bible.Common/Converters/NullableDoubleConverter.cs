/*
 * Reads nullable doubles from JSON numbers or numeric strings and gives null for anything else.
 * Writes them back as JSON numbers or null.
 */
using System;
using System.Globalization;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.Common.Converters;

public class NullableDoubleConverter : JsonConverter<double?>
{
    public override double? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return reader.GetDouble();
        }
        else if (reader.TokenType == JsonTokenType.String)
        {
            string stringValue = reader.GetString();

            // Empty strings and unparseable text become null; parsing uses the invariant culture, so
            // "3.5" reads as 3.5 on every machine and "3,5" reads as null.
            if (!string.IsNullOrEmpty(stringValue) && double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
        }

        // Null tokens, booleans and any other token type fall through to null.
        return null;
    }

    public override void Write(
        Utf8JsonWriter writer,
        double? value,
        JsonSerializerOptions? options)
    {
        // A null writer is skipped silently here instead of raising an ArgumentNullException.
        if (writer is not null)
        {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                // WriteNumberValue throws an ArgumentException for NaN or infinity.
                writer.WriteNumberValue(value.Value);
            }
        }
    }
}
