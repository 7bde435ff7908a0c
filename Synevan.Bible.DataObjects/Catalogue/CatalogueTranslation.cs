using System;
using System.Collections.Generic;
using System.Linq;
using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// One translation as a build wants to use it — its content location, the books it publishes
    /// and the licences that say whether it may be distributed.
    /// </summary>
    public sealed class CatalogueTranslation
    {
        /// <summary>
        /// The identifier the catalogue keys the translation on, rather than <see cref="Id" />,
        /// which two collections can share.
        /// </summary>
        public required string Key
        {
            get;
            init;
        }

        /// <summary>Which collection the translation was found in.</summary>
        public required string CollectionId
        {
            get;
            init;
        }

        /// <summary>The display name of that collection.</summary>
        public required string CollectionName
        {
            get;
            init;
        }

        public required string Id
        {
            get;
            init;
        }

        public required string LanguageCode
        {
            get;
            init;
        }

        public required ManifestName Name
        {
            get;
            init;
        }

        public int? Year
        {
            get;
            init;
        }

        public bool IsRightToLeft
        {
            get;
            init;
        }

        public string Attribution
        {
            get;
            init;
        }

        public string AttributionUrl
        {
            get;
            init;
        }

        /// <summary>
        /// Keys into BibleCatalogue.Licenses; the full definitions are not copied here.
        /// </summary>
        public IReadOnlyList<string> LicenseKeys
        {
            get;
            init;
        } = Array.Empty<string>();

        /// <summary>What the license allows with it — the basis for the free/non-commercial grouping.</summary>
        public LicenseRestrictions Restrictions
        {
            get;
            init;
        } = new LicenseRestrictions();

        public IReadOnlyList<string> Tags
        {
            get;
            init;
        } = Array.Empty<string>();

        /// <summary>The base content URL — every book is beneath it.</summary>
        public required string ContentUrl
        {
            get;
            init;
        }

        /// <summary>
        /// Whether the translation is tagged as recommended.
        /// </summary>
        public bool IsRecommended
        {
            get
            {
                // Case is ignored, so "Recommended" counts.
                return Tags.Contains("recommended", StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>How the translation can be delivered on this host.</summary>
        public DeliveryPolicy Delivery
        {
            get;
            init;
        }

        /// <summary>
        /// Defaults to no books, so a testament the source leaves out reads as empty.
        /// </summary>
        public BookSelection BooksOt
        {
            get;
            init;
        } = BookSelection.NoBooks;

        public BookSelection BooksNt
        {
            get;
            init;
        } = BookSelection.NoBooks;

        public IReadOnlyList<string> PartialBooks
        {
            get;
            init;
        } = Array.Empty<string>();

        /// <summary>
        /// True when every book of both testaments is published and none of them is partial.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Needs both testaments whole and no partial books; a single partial book makes it
                // false.
                if (BooksOt.All && BooksNt.All)
                {
                    return PartialBooks.Count == 0;
                }
                return false;
            }
        }

        /// <summary>Whether this copy is counted for its language.</summary>
        public bool IsPreferred
        {
            get;
            init;
        } = true;

        /// <summary>Every collection that publishes an equivalent copy.</summary>
        public IReadOnlyList<string> AlsoAvailableFrom
        {
            get;
            init;
        } = Array.Empty<string>();

        /// <summary>True when the translation cannot be fetched offline on this host.</summary>
        public bool RequiresConnection
        {
            get
            {
                // Only Offline allows offline use: the other policies are read over the network.
                return Delivery != DeliveryPolicy.Offline;
            }
        }

        /// <summary>
        /// The book codes of <paramref name="booksInOrder" /> the translation publishes, lowercased
        /// the way the content URLs address them and in canonical order.
        /// </summary>
        public IReadOnlyList<string> BookCodes(IReadOnlyList<string> booksInOrder)
        {
            ArgumentNullException.ThrowIfNull(booksInOrder);
            var wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            void include(
                BookSelection selection,
                IEnumerable<string> all)
            {
                foreach (var code in selection.All ? all : selection.Books)
                {
                    wanted.Add(code);
                }
            }

            // The first 39 books in order are taken as the Old Testament and the rest as the New,
            // so booksInOrder must follow that canonical split.
            include(BooksOt, booksInOrder.Take(BibleCanon.OldTestamentBooks));
            include(BooksNt, booksInOrder.Skip(BibleCanon.OldTestamentBooks));
            // Follows booksInOrder, not the selection, so codes missing from it are dropped and
            // duplicates collapse. For example, NT All with 66 books gives 27 lowercased codes.
            return booksInOrder.Where(wanted.Contains).Select(book => book.ToLowerInvariant()).ToList();
        }

        /// <summary>The content URL of one book.</summary>
        public string BookUrl(string bookCode)
        {
            ArgumentNullException.ThrowIfNull(bookCode);
            // ContentUrl must end with a separator, since the name is appended directly: a base of
            // ".../kjv/" with "GEN" gives ".../kjv/gen.json".
            return ContentUrl + bookCode.ToLowerInvariant() + ".json";
        }
    }
}
