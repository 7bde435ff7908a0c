/*
 * Supplies one fixed header name string through an expression-bodied static property.
 */
namespace Synevan.Bible.Common.Settings;

public static class GlobalSetting
{
    public static string ApiSettingHeaderKey => "x-rba-key";
}
