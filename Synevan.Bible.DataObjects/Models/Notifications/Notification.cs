using MudBlazor;

namespace Synevan.Bible.DataObjects.Models.Notifications;

/// <summary>A message for the reader, shown in the snackbar and kept in the notification list.</summary>
public class Notification
{
    public string Message { get; set; } = string.Empty;

    public Severity Severity { get; set; }

    /// <summary>The text of the snackbar's action button; none when null.</summary>
    public string? ActionText { get; set; }

    public Color ActionColour { get; set; } = Color.Default;

    /// <summary>When true, the snackbar stays until it is acted on.</summary>
    public bool RequiresInteraction { get; set; }

    public bool ShowCloseIcon { get; set; } = true;

    public Func<Snackbar, Task>? ActionOnClick { get; set; }

    public static Notification Info(string message) => new() { Message = message, Severity = Severity.Info };

    public static Notification Error(string message) => new() { Message = message, Severity = Severity.Error };

    public static Notification Warning(string message) => new() { Message = message, Severity = Severity.Warning };

    public static Notification Success(string message) => new() { Message = message, Severity = Severity.Success };
}
