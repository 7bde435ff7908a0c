namespace Synevan.Bible.DataObjects.Catalogue;

// The kind of host serving licensed content.
public enum HostKind
{
  /// <summary>
  /// Content is served from a website rather than an app.
  /// </summary>
  Web,
  App,
  Production // the published web host, where signed-in collections are only cached on login
}
