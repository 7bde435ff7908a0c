namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>A translation left out of the catalogue, under its catalogue key, and why.</summary>
public sealed record SkippedTranslation(string Key, string Reason);
