using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// Reads <see cref="BookSelection" /> off either of the two shapes a codes object carries it
    /// in: the boolean for a testament with every book in it, or the array for one with only some.
    /// Writes it back as it was read.
    /// </summary>
    public sealed class BookSelectionConverter : JsonConverter<BookSelection>
    {
        /// <summary>
        /// True means every book. An array lists the books, keeping only its non-empty strings.
        /// Anything else, including false, means no books.
        /// </summary>
        public override BookSelection Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                // Returns the shared AllBooks instance, not a copy.
                case JsonTokenType.True:
                    return BookSelection.AllBooks;
                case JsonTokenType.StartArray:
                {
                    var codes = new List<string>();
                    // Stops at the array's closing token, leaving the reader where the serializer
                    // expects it.
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        // Numbers, nulls and nested tokens in the array are passed over; a nested
                        // array's own end token would close this loop early.
                        if (reader.TokenType != JsonTokenType.String)
                        {
                            continue;
                        }
                        var code = reader.GetString();
                        if (!string.IsNullOrEmpty(code))
                        {
                            codes.Add(code);
                        }
                    }
                    return new BookSelection
                    {
                        Books = codes
                    };
                }
                default:
                    // Any other shape is skipped and read as no books.
                    reader.Skip();
                    return BookSelection.NoBooks;
            }
        }

        /// <summary>
        /// A NoBooks value is written as an empty array, not false, so it reads back as no books
        /// through the array path.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, BookSelection value, JsonSerializerOptions options)
        {
            System.ArgumentNullException.ThrowIfNull(writer);
            System.ArgumentNullException.ThrowIfNull(value);
            if (value.All)
            {
                writer.WriteBooleanValue(true);
                return;
            }
            writer.WriteStartArray();
            foreach (var code in value.Books)
            {
                writer.WriteStringValue(code);
            }
            writer.WriteEndArray();
        }
    }
}
