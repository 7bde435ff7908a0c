using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// One catalogue the client reads, as it is registered: where to read it, what address to take
    /// content from, and whether the user may redirect it.
    /// </summary>
    /// <remarks>
    /// This is a different object from the collection manifest the host publishes at
    /// <see cref="ManifestUrl" /> — that one describes a set of translations, this one points at it.
    /// </remarks>
    public sealed class CollectionDescriptor
    {
        /// <summary>A stable identifier the rest of the system keys on.</summary>
        public string Id
        {
            get;
            set;
        } = string.Empty;

        /// <summary>The display name.</summary>
        public string Name
        {
            get;
            set;
        } = string.Empty;

        /// <summary>The catalogue index itself — the one place to start reading from.</summary>
        public string ManifestUrl
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// The address content is read from, or null to use the manifest's own location.
        /// </summary>
        public string BaseUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the collection may be switched.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public CollectionAccess Access
        {
            get;
            set;
        }

        /// <summary>Higher first — where two collections present the same identifier, the higher one wins.</summary>
        public int Priority
        {
            get;
            set;
        }

        /// <summary>When true, a failed load is reported but does not leave the client without a catalogue.</summary>
        public bool Optional
        {
            get;
            set;
        }

        /// <summary>The official source, which every client starts with.</summary>
        public static CollectionDescriptor Official
        {
            // Every client starts from this descriptor, with a priority of 10.
            get;
        } = new CollectionDescriptor
        {
            Id = "official",
            Name = "Official",
            ManifestUrl = "https://v1.fetch.bible/manifest.json",
            Priority = 10
        };

        /// <summary>The address content is read from, with any trailing slash removed.</summary>
        /// <remarks>
        /// When there is no base of its own this is the manifest's location, which is what a client
        /// taking the address literally has always assumed.  When there is a base these differ by the
        /// directories between them, so a collection whose content lives beside its index sets it.
        /// </remarks>
        [JsonIgnore]
        public string ContentBaseUrl
        {
            get
            {
                // An explicit base wins; a trailing slash is trimmed so that paths can be joined
                // the same way.
                if (!string.IsNullOrWhiteSpace(BaseUrl))
                {
                    return BaseUrl.TrimEnd('/');
                }
                var slash = ManifestUrl.LastIndexOf('/');
                // A slash inside the scheme's "//", or none at all, means there is no directory to
                // strip, so the whole URL is used.
                if (slash <= "https://".Length)
                {
                    return ManifestUrl.TrimEnd('/');
                }
                return ManifestUrl[..slash];
            }
        }
    }
}
