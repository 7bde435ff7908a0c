namespace Synevan.Bible.DataObjects.Exceptions
{
    /// <summary>
    /// Thrown when a delete operation fails.
    /// </summary>
    public class DeleteException : Exception
    {
        /// <summary>
        /// Carries the message, and optionally the cause, of a failed delete.
        /// </summary>
        public DeleteException(string message) : base(message) { }
        public DeleteException(string message, Exception innerException) : base(message, innerException) { }
    }
}
