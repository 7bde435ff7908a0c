using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>What a licence forbids; a new instance forbids nothing.</summary>
public sealed class LicenseRestrictions
{
    [JsonPropertyName("forbid_commercial")]
    public bool ForbidCommercial { get; set; }

    [JsonPropertyName("derivatives")]
    public DerivativesRule Derivatives { get; set; }

    /// <summary>Restrictions as strict as <paramref name="a" /> and <paramref name="b" /> combined.</summary>
    public static LicenseRestrictions Strictest(LicenseRestrictions a, LicenseRestrictions b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        return new LicenseRestrictions
        {
            ForbidCommercial = a.ForbidCommercial || b.ForbidCommercial,
            // Forbidden beats SameLicense, which beats Allowed.
            Derivatives = a.Derivatives == DerivativesRule.Forbidden || b.Derivatives == DerivativesRule.Forbidden
                ? DerivativesRule.Forbidden
                : a.Derivatives == DerivativesRule.SameLicense || b.Derivatives == DerivativesRule.SameLicense
                    ? DerivativesRule.SameLicense
                    : DerivativesRule.Allowed
        };
    }
}
