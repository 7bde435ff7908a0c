using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Auth;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Models;
using Synevan.Bible.DataObjects.Models.Notifications;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Base;

namespace Synevan.Bible.Services.Platform
{
	/// <summary>
	/// Keeps the in-app notifications and tells subscribers when one is added, removed or all are
	/// cleared.
	/// </summary>
	public class NotificationService : BaseService<NotificationService>, INotificationService
	{
		// The notifications
		private readonly HashSet<Notification> _notifications = new();

		public NotificationService(ILogger<NotificationService> logger) : base(logger)
		{

		}

		#region Events

		// Events to notify Pages and Components
		public event EventHandler<NotificationEventArgs> NotificationChanged;


		#endregion

		#region Properties

		// The count of notifications
		public int? Count => _notifications?.Count;


		// Whether there are notifications
		public bool HasNotifications => Count > 0;


		// The notifications
		public IEnumerable<Notification> Notifications => _notifications;


		#endregion

		#region Methods

		// Adds a notification to the list to be displayed
		public void Add(Notification notification, bool showOnSnackbar = true, bool showOnNotifications = true)
		{
			try
			{
				Logger.LogDebug("Add :: Start");
				
				if (showOnNotifications)
				{
					// A HashSet keeps one copy of each notification, so adding an equal one again
					// does not grow the list, though the event still fires.
					_notifications.Add(notification);
				}

				// Inform subscribers of the notification event
				RaiseNotification(notification, showOnSnackbar, NotificationActionType.Add);
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed, so a failing subscriber does not stop the
				// caller.
				Logger.LogError(e, "Add :: Error");
				Logger.LogError(e.ToString());
			}
			finally
			{
				Logger.LogDebug("Add  :: End");
			}

		}

		// Removes a notification from the list to be displayed
		public void Remove(Notification notification)
		{
			try
			{
				Logger.LogDebug("Remove :: Start");

                // Removing a notification that is not in the list does nothing, but subscribers
                // are still told.
                _notifications.Remove(notification);

				// Inform subscribers of the notification event
				RaiseNotification(notification, showOnSnackbar: false, actionType: NotificationActionType.Remove);
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Remove :: Error");
				Logger.LogError(e.ToString());
			}
			finally
			{
				Logger.LogDebug("Remove  :: End");
			}

		}


		// Clears the notifications
		public void Clear()
		{
			try
			{
				Logger.LogDebug("Clear :: Start");

                _notifications.Clear();

				// Inform subscribers of the notification event
				RaiseNotification(null, showOnSnackbar: false, actionType:NotificationActionType.Clear);
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Clear :: Error");
				Logger.LogError(e.ToString());
			}
			finally
			{
				Logger.LogDebug("Clear  :: End");
			}
		}

		// Adds a notification to the notifications that will be displayed
		public void AddInfo(string message)
		{
			// Create the notification message
			var notification = Notification.Info(message);

			Add(notification);
		}

		// Adds an error notification to the notifications that will be displayed
        public void AddError(string message)
        {
            var notification = Notification.Error(message);

            Add(notification);
        }

        // Adds an error notification to the notifications that will be displayed
        public void AddError(Exception e)
        {
            // A null exception gives an error notification with an empty message rather than
            // throwing.
            var notification = Notification.Error(e?.Message ?? string.Empty);

            Add(notification);
        }

        // Adds a warning notification to the notifications that will be displayed
        public void AddWarning(string warning)
        {
            var notification = Notification.Warning(warning);

            Add(notification);
        }

        // Adds a success notification to the notifications that will be displayed
        public void AddSuccess(string message)
        {
            var notification = Notification.Success(message);

            Add(notification);
        }

        #endregion


        #region Events

        // Raise the notification service event
        private void RaiseNotification(Notification notification = null,
			bool showOnSnackbar = true, NotificationActionType actionType = NotificationActionType.Close)
		{
			var handler = NotificationChanged;
			handler?.Invoke(this, new NotificationEventArgs
			{
				Notification = notification,
				ShowOnSnackBar = showOnSnackbar,
				ActionType = actionType
			});
		}

		#endregion
	}
}
