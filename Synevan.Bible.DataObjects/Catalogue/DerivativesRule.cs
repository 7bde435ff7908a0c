using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

// Who may build derivative works on this collection, and on what terms.
[JsonConverter(typeof(DerivativesRuleConverter))]
public enum DerivativesRule
{
  /// <summary>
  /// Derivative works permitted without any licence restriction.
  /// </summary>
  Allowed,
  Forbidden,   // no derivative works at all
  SameLicense  // derivatives only under the same licence
}
