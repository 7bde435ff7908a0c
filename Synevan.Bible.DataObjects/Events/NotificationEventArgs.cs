namespace Synevan.Bible.DataObjects.Events
{
    /// <summary>
    /// Event args for when a notification is raised by the system, containing the message to be displayed to the user.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Passed with the notification whether or not it is shown, so listeners still receive it.
        /// </summary>
        public NotificationActionType ActionType { get; set; }
        public Models.Notifications.Notification Notification { get; set; }
        /// <summary>
        /// If true, the notification will be displayed in the snack bar, otherwise it will not be displayed but this property and its associated notification will still be passed.
        /// </summary>
        public bool ShowOnSnackBar { get; set; } = true;
    }
}
