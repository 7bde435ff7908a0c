namespace Synevan.Bible.DataObjects.Models.Layouts;

public enum ColourMode
{
  /// <summary>
  /// Both applies in light and dark themes alike.
  /// </summary>
  Both,
  Light,
  Dark,
  LightPhase // the light theme's own colours, over the ones for both
}
