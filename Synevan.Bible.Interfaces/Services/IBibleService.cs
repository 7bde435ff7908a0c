namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The app's own API (the "OpenApi" client).
/// </summary>
public interface IBibleService
{
    Task GetManifest();
}
