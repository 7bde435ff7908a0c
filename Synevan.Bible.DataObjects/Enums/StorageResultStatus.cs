/*
 * Outcome codes; Success is zero, so an unset value reads Success.
 */
using Synevan.Bible.Common.Extensions;

namespace Synevan.Bible.DataObjects.Enums;

public enum StorageResultStatus
{
  Unknown = -1,
  Success = 0,
  Failed = 1,
  Warning = 2,
  Skipped = 3,
  NotExist = 4,
}
