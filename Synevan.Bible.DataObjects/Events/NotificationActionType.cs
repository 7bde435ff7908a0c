/*
 * None is zero, the default, so unset actions read as None.
 */
namespace Synevan.Bible.DataObjects.Events;

public enum NotificationActionType
{
  None,
  Add,
  Remove,
  Clear,
  Close
}
