using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>
///     Converts a JSON value for the <c>"derivatives"</c> field into a <see cref="DerivativesRule" />.
///     <para>
///         Accepted JSON forms:
///         <list type="bullet">
///             <item><description><c>true</c> → <see cref="DerivativesRule.Forbidden" /></description></item>
///             <item><description><c>false</c> or <c>null</c> → <see cref="DerivativesRule.Allowed" /></description></item>
///             <item>
///                 <description>
///                     A string containing <c>"same"</c> (e.g. <c>"same-license"</c>) →
///                     <see cref="DerivativesRule.SameLicense" />
///                 </description>
///             </item>
///             <item>
///                 <description>
///                     Any other value → <see cref="DerivativesRule.Forbidden" />
///                     (conservative: unknown restrictions must be treated as restrictive, never permissive)
///                 </description>
///             </item>
///         </list>
///     </para>
/// </summary>
public sealed class DerivativesRuleConverter : JsonConverter<DerivativesRule>
{
    /// <inheritdoc />
    public override DerivativesRule Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True:
                return DerivativesRule.Forbidden;
            case JsonTokenType.False:
            case JsonTokenType.Null:
                return DerivativesRule.Allowed;
            case JsonTokenType.String:
                var s = reader.GetString();
                // Matching is case-insensitive and by substring, so "same-license", "SAME" or
                // "sameAsSource" all map to SameLicense; a null string token falls through to
                // Forbidden.
                return s is not null && s.Contains("same", StringComparison.OrdinalIgnoreCase)
                    ? DerivativesRule.SameLicense
                    : DerivativesRule.Forbidden; // unknown string → conservative restriction
            default:
                // Skip consumes the whole value when the token is an object or array start, so the
                // reader ends on its last token as the converter contract requires; returning
                // without it would leave the rest of the value unread.
                reader.Skip();
                return DerivativesRule.Forbidden;
        }
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, DerivativesRule value, JsonSerializerOptions options)
    {
        ArgumentNullException.ThrowIfNull(writer);

        switch (value)
        {
            case DerivativesRule.Forbidden:
                // Write emits the same forms Read accepts, so a value round-trips: Forbidden as
                // true, SameLicense as "same-license", everything else as false.
                writer.WriteBooleanValue(true);
                break;
            case DerivativesRule.SameLicense:
                writer.WriteStringValue("same-license");
                break;
            case DerivativesRule.Allowed:
            // Any undefined enum value is written as false, which reads back as Allowed.
            default:
                writer.WriteBooleanValue(false);
                break;
        }
    }
}
