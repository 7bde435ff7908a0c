/*
 * Serializes with System.Text.Json as the strings "ltr" and "rtl", not as numbers.
 */
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Enums;

// Text direction of scripture text.
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum BibleDirection
{
  [JsonStringEnumMemberName("ltr")]
  Ltr,

  [JsonStringEnumMemberName("rtl")]
  Rtl
}
