namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// Where the reader last was, kept whole under one storage key.
/// </summary>
/// <param name="Translation">The catalogue key of the translation read, e.g. <c>official:eng_bsb</c>.</param>
public sealed record ReadingPosition(string Translation);
