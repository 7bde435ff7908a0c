namespace Synevan.Bible.DataObjects.Catalogue;

// How a collection may be obtained: openly, or only by entitled subscribers.
public enum CollectionAccess
{
  /// <summary>
  /// Open to anyone, without any entitlement check.
  /// </summary>
  Public,
  Entitled,
  SignInRequired // open to any reader who has signed in
}
