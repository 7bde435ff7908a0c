namespace Synevan.Bible.Common.AuthHandlers;

/// <summary>
/// The message handler registered for the app's own API. No client attaches it yet, so it hands
/// every request on unchanged.
/// </summary>
public class ApiAuthorizationMessageHandler : DelegatingHandler
{
}
