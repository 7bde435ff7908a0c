/*
 * Declares how notifications are added, removed, cleared and listed, with an event for changes. It
 * has shortcuts for info, error, warning and success messages. Add lets a caller choose separately
 * whether a notification shows on the snackbar, in the list, or both; both default to true.
 */
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Models.Notifications;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The notifications shown on the snackbar and in the notification list.
/// </summary>
public interface INotificationService
{
    event EventHandler<NotificationEventArgs> NotificationChanged;

    int? Count { get; }

    bool HasNotifications { get; }

    IEnumerable<Notification> Notifications { get; }

    void Add(Notification notification, bool showOnSnackbar = true, bool showOnNotifications = true);

    void Remove(Notification notification);

    void Clear();

    void AddInfo(string message);

    void AddError(string message);

    void AddError(Exception e);

    void AddWarning(string warning);

    void AddSuccess(string message);
}
