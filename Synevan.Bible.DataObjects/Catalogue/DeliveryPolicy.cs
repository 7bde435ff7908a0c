namespace Synevan.Bible.DataObjects.Catalogue;

// How a collection's members may be held: offline, online only, or not at all.
public enum DeliveryPolicy
{
  /// <summary>
  /// Members may be stored on the device for reading offline.
  /// </summary>
  Offline,
  OnlineOnly,
  Blocked,
  Cacheable,    // read online, and may be kept in the browser's cache
  CachedOnLogin // as Cacheable, but only for a signed-in reader
}
