namespace Synevan.Bible.DataObjects.Packs;

/// <summary>The outcome of downloading a translation pack.</summary>
/// <param name="Succeeded">Whether the pack was downloaded and stored.</param>
/// <param name="Info">The pack now on the device, if any - after a failure, the one from before.</param>
/// <param name="Error">A message for the user, when it failed.</param>
public sealed record PackResult(bool Succeeded, PackInfo? Info, string? Error);
