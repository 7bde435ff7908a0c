namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// One collection as the client read it — what it was asked, what came back, and whether it
    /// came from the cache or the network.  <see cref="Manifest" /> is null when the load failed and
    /// nothing was cached, and <see cref="Error" /> then says why.
    /// </summary>
    public sealed record CollectionLoadResult(
        CollectionDescriptor Descriptor,
        CollectionManifest Manifest,
        bool FromCache,
        string Error);
}
