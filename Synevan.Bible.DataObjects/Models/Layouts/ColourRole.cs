/*
 * Three colour roles; Primary, as zero, is the default value.
 */
namespace Synevan.Bible.DataObjects.Models.Layouts;

public enum ColourRole
{
  Primary,
  Secondary,
  Tertiary
}
