namespace Synevan.Bible.DataObjects.Exceptions
{
    /// <summary>
    /// Thrown when a requested resource is not found.
    /// </summary>
    public class NotFoundException : Exception
    {
        /// <summary>
        /// Carries the message, and optionally the cause, of a missing resource.
        /// </summary>
        public NotFoundException(string message) : base(message) { }
        public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
