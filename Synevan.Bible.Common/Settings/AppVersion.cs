/*
 * Reads the host assembly's informational version, splits it at the first plus sign into a version
 * and a commit, and formats both for display. Until Initialize runs, or when the attribute is
 * missing or blank, Version stays "unknown" and Commit stays empty.
 */
using System.Reflection;

namespace Synevan.Bible.Common.Settings;

/// <summary>
/// The semantic release and build commit read from the host assembly's
/// AssemblyInformationalVersion, e.g. "1.5.12+008ba2f".
/// </summary>
public static class AppVersion
{
    public static string Version { get; private set; } = "unknown";
    public static string Commit { get; private set; } = string.Empty;

    public static string Display => Commit.Length > 0 ? $"v{Version} · {Commit}" : $"v{Version}";

    public static void Initialize(Assembly hostAssembly)
    {
        var informational = hostAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (string.IsNullOrWhiteSpace(informational))
        {
            return;
        }

        // Example: "2.0.1+abc123" gives Version "2.0.1" and Commit "abc123"; without a plus sign,
        // the whole string becomes the version.
        var separator = informational.IndexOf('+', StringComparison.Ordinal);
        Version = separator < 0 ? informational : informational[..separator];
        Commit = separator < 0 ? string.Empty : informational[(separator + 1)..];
    }
}
