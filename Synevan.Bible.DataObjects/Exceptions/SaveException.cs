namespace Synevan.Bible.DataObjects.Exceptions
{
    /// <summary>
    /// Thrown when a save/create/update operation fails.
    /// </summary>
    public class SaveException : Exception
    {
        /// <summary>
        /// Carries the message, and optionally the cause, of a failed save.
        /// </summary>
        public SaveException(string message) : base(message) { }
        public SaveException(string message, Exception innerException) : base(message, innerException) { }
    }
}
