/*
 * None, as zero, is the default; Book and Bible follow.
 */
namespace Synevan.Bible.DataObjects.Search;

public enum SearchScope
{
  None,
  Book,
  Bible
}
