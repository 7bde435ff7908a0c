namespace Synevan.Bible.DataObjects.Events
{
    /// <summary>
    /// Event args for when a major update occurs in the system, naming the property that changed.
    /// </summary>
    public class MajorUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The name of the property that changed, which observers use to decide what to refresh.
        /// </summary>
        public MajorUpdateEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }
        public string PropertyName { get; set; }
    }
}
