using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.DataObjects.Packs;

/// <summary>A translation that is on this device, with the receipt that says what is there.</summary>
/// <param name="Translation">The catalogue's description of the translation.</param>
/// <param name="Info">What was installed: the books and size it covers.</param>
public sealed record InstalledPack(CatalogueTranslation Translation, PackInfo Info);
