/*
 * Client settings: addresses, the non-commercial flag and registered collections, plus a type
 * pairing an endpoint with a translation.
 */
using System.Collections.ObjectModel;
using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.DataObjects.Configs
{
    public class BibleClientConfig
    {
        public string ShareBaseUrl { get; set; }
        public string StoriesUrl { get; set; }
        public string ArtworkUrl { get; set; }
        public bool HideNonCommercial { get; set; }
        public string[] CollectionEndpoints { get; set; }
        public string CollectionDataEndpoint { get; set; }
        /// <summary>
        /// Starts empty, so it can be iterated without a null check.
        /// </summary>
        public Collection<CollectionDescriptor> Collections { get; set; } = [];
    }

    public class BibleTranslationEndpoint
    {
        public required string Endpoint { get; set; }
        public required string TranslationId { get; set; }
    }
}
