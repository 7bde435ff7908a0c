namespace Synevan.Bible.App.UI.Components.Controls;

/// <summary>
/// Screen-space rectangle the popup anchors to (document coords).
/// </summary>
public sealed record AnchorRect(double Top, double Left, double Width, double Height);
