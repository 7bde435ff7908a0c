namespace Synevan.Bible.DataObjects.Stories;

/// <summary>One story card on the home page.</summary>
/// <param name="Title">The card's heading.</param>
/// <param name="Summary">A line or two under it; may be empty.</param>
/// <param name="Href">Where the card leads, as the file gives it.</param>
/// <param name="ImageUrl">Its picture's address, or null for none.</param>
public sealed record Story(string Title, string Summary, string Href, string? ImageUrl);
