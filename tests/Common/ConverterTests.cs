/*
 * Checks that the project's JSON converters do not depend on the current culture. A timestamp and
 * a nullable timestamp written under German culture read back equal under US culture. A quoted
 * decimal reads as 3.5 even under German culture. The current culture is always restored in
 * finally.
 */
using System.Globalization;
using System.Text.Json;
using Synevan.Bible.Common.Converters;

namespace Synevan.Bible.Tests.Common;

public class ConverterTests
{
    private static readonly JsonSerializerOptions Options = new()
    {
        Converters = { new DateTimeOffsetConverter(), new NullableDateTimeOffsetConverter(), new NullableDoubleConverter() }
    };

    [Fact]
    public void TimestampsWrittenOnOneCultureReadBackWholeOnAnotherAndQuotedNumbersReadTheSameEverywhere()
    {
        var culture = CultureInfo.CurrentCulture;
        // The 250 ms part shows milliseconds survive the round trip. DateTimeOffset equality
        // compares instants, so the +2 hour offset itself is not checked.
        var at = new DateTimeOffset(2025, 3, 1, 9, 30, 15, 250, TimeSpan.FromHours(2));
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var json = JsonSerializer.Serialize(at, Options);
            var nullable = JsonSerializer.Serialize<DateTimeOffset?>(at, Options);
            // German writes the dot as its thousands separator.
            Assert.Equal(3.5, JsonSerializer.Deserialize<double?>("\"3.5\"", Options));

            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal(at, JsonSerializer.Deserialize<DateTimeOffset>(json, Options));
            Assert.Equal(at, JsonSerializer.Deserialize<DateTimeOffset?>(nullable, Options));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
