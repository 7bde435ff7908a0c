using Synevan.Bible.DataObjects.Enums;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The host the app runs in; each host registers its own.
/// </summary>
public interface IPlatformService
{
    PlatformType Type { get; }
}
