/*
 * Unknown is pinned to zero; the rest follow as one and two.
 */
namespace Synevan.Bible.DataObjects.Packs;

public enum PackUpdateStatus
{
  Unknown = 0,
  UpToDate,
  UpdateAvailable
}
