/*
 * Platform kinds; Web is first, so a default value is Web.
 */
namespace Synevan.Bible.DataObjects.Enums;

public enum PlatformType
{
  Web,
  Mobile,
  Desktop,
  TV,
  Watch,
  Unknown,
  MAUI
}
