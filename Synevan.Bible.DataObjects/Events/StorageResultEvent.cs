using Synevan.Bible.DataObjects.Enums;

namespace Synevan.Bible.DataObjects.Events
{
    /// <summary>
    /// Represents the result of a storage operation, including any associated message and a unique transaction identifier.
    /// </summary>
    public class StorageResultEvent
    {
        /// <summary>
        /// Matches a result to the storage operation that raised it.
        /// </summary>
        public Guid Transaction { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// The outcome of the operation; Message adds detail.
        /// </summary>
        public StorageResultStatus Status { get; set; }
    }
}
