/*
 * Reads nullable DateTime values from JSON, turning null tokens and unparseable text into null;
 * writing always throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.Common.Converters;

public class NullableDateTimeConverter : JsonConverter<DateTime?>
{
    /// <summary>
    /// This TryParse overload uses the current culture, so the same text can parse differently on
    /// different machines.
    /// </summary>
    public override DateTime? Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options) =>
        reader.TokenType != JsonTokenType.Null
            && DateTime.TryParse(reader.GetString(), out DateTime dateTime)
            ? dateTime
            : null;

    public override void Write(
        Utf8JsonWriter writer,
        DateTime? value,
        JsonSerializerOptions options) =>
        throw new NotSupportedException();
}
