namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// What the UI handed the catalogue when it asked it to refresh.
    /// </summary>
    public sealed class CatalogueOptions
    {
        /// <summary>The host the build runs on.</summary>
        public HostKind Host
        {
            // The host the refresh runs on.
            get;
            set;
        }

        /// <summary>
        /// Whether to leave out translations whose licence forbids commercial use.
        /// </summary>
        public bool HideNonCommercial
        {
            // When true, translations whose licence forbids commercial use are left out.
            get;
            set;
        }
    }
}
