// Stand-in for the Syncfusion.Licensing package, which is not served here. It keeps the licence key
// it is given and makes none up; no Syncfusion component is used by the app.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>The key last registered, or null when none was.</summary>
    public static string? LicenseKey { get; private set; }

    public static void RegisterLicense(string licenseKey) => LicenseKey = licenseKey;
}
