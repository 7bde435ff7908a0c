using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// Which books a translation publishes within a testament — every book or only some.
    /// </summary>
    [JsonConverter(typeof(BookSelectionConverter))]
    public sealed class BookSelection
    {
        /// <summary>True when every book of the testament is published.</summary>
        public bool All
        {
            // When true, Books is ignored.
            get;
            set;
        }

        /// <summary>
        /// The books that are published.  Empty with <see cref="All" /> false means none — a
        /// testament a translation carries no books for.
        /// </summary>
        public IReadOnlyList<string> Books
        {
            get;
            set;
        } = System.Array.Empty<string>();

        /// <summary>True when at least one book is published.</summary>
        public bool Any
        {
            // True for All whatever Books holds; otherwise true only when Books holds at least one
            // code.
            get
            {
                if (!All)
                {
                    return Books.Count > 0;
                }
                return true;
            }
        }

        /// <summary>
        /// A shared instance; changing it through its setters would change every selection that
        /// uses it.
        /// </summary>
        public static BookSelection AllBooks
        {
            get;
        } = new BookSelection
        {
            All = true
        };

        /// <summary>
        /// Shared like AllBooks: All is false and Books is empty.
        /// </summary>
        public static BookSelection NoBooks
        {
            get;
        } = new BookSelection();
    }
}
