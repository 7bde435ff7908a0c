/*
 * Immutable record describing one artwork image, with its pixel size also given as a ratio string.
 */
using System;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Artwork;

public sealed record ArtworkImage(string Id, ArtworkPlace Place,
    int Width, int Height,
    string Colour, string Src, string Thumb) {
    /// <summary>
    /// Invariant formatting keeps the digits culture-independent; a width of 1920 and height of
    /// 1080 give "1920 / 1080", unreduced.
    /// </summary>
    public string AspectRatio => FormattableString.Invariant($"{Width} / {Height}");
}
