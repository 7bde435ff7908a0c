using Microsoft.Extensions.Configuration;

namespace Synevan.Bible.Common.Settings;

/// <summary>
/// Exposes the loaded IConfiguration to consumers outside the component tree.
/// </summary>
public static class SettingProvider
{
    /// <summary>
    /// Stays null until Initialize runs, so callers outside the component tree have to handle null.
    /// </summary>
    public static IConfiguration? Configuration { get; set; }

    public static void Initialize(IConfiguration configuration)
    {
        Configuration = configuration;
    }
}
