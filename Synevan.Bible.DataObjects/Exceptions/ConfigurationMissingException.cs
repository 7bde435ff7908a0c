namespace Synevan.Bible.DataObjects.Exceptions
{
    /// <summary>
    /// Exception thrown when a required configuration is missing or invalid, indicating that the application cannot proceed without resolving the configuration issue.
    /// </summary>
    public class ConfigurationMissingException : Exception
    {
        /// <summary>
        /// Raised when the application cannot continue until the configuration is corrected.
        /// </summary>
        public ConfigurationMissingException(string message) : base(message) { }
        public ConfigurationMissingException(string message, Exception innerException) : base(message, innerException) { }
    }
}
