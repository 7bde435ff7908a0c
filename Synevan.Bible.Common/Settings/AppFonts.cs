namespace Synevan.Bible.Common.Settings;

/// <summary>
/// The fonts a user can choose from, with their CSS font stacks. The generic family at the end
/// of each stack is a fallback.
/// </summary>
public sealed record FontChoice(string Key, string Label, string Stack)
{
    /// <summary>The individual families in this stack, without CSS quotes.</summary>
    public IReadOnlyList<string> Families => Stack
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(f => f.Trim('\'', '"'))
        .ToList();
}

public static class AppFonts
{
    public const string DefaultUiKey = "montserrat";
    public const string DefaultReaderKey = "serif";
    /// <summary>
    /// Range of reader text sizes offered; the default sits inside it.
    /// </summary>
    public const int MinReaderSize = 14;
    public const int MaxReaderSize = 32;
    public const int DefaultReaderSize = 18;

    /// <summary>
    /// Keys are looked up by exact, case-sensitive match, and each list must include its default
    /// key or the fallback First throws.
    /// </summary>
    public static IReadOnlyList<FontChoice> Ui { get; } =
    [
        new("montserrat", "Montserrat", "Montserrat, Roboto, Helvetica, Arial, sans-serif"),
        new("roboto", "Roboto", "Roboto, Helvetica, Arial, sans-serif"),
        new("system", "Device default", "system-ui, -apple-system, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif"),
    ];

    /// <summary>
    /// Shares the "montserrat", "roboto" and "system" keys with Ui, so a stored key stays
    /// meaningful when switched between lists.
    /// </summary>
    public static IReadOnlyList<FontChoice> Reader { get; } =
    [
        new("serif", "Serif (Georgia)", "Georgia, 'Times New Roman', serif"),
        new("palatino", "Serif (Palatino)", "'Palatino Linotype', Palatino, 'Book Antiqua', Georgia, serif"),
        new("montserrat", "Montserrat", "Montserrat, Roboto, Helvetica, Arial, sans-serif"),
        new("roboto", "Roboto", "Roboto, Helvetica, Arial, sans-serif"),
        new("system", "Device default", "system-ui, -apple-system, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif"),
    ];

    /// <summary>The UI font matching a key, falling back to the default when unknown.</summary>
    public static FontChoice FindUi(string? key) =>
        Ui.FirstOrDefault(f => f.Key == key) ?? Ui.First(f => f.Key == DefaultUiKey);

    /// <summary>The reader font matching a key, falling back to the default when unknown.</summary>
    public static FontChoice FindReader(string? key) =>
        Reader.FirstOrDefault(f => f.Key == key) ?? Reader.First(f => f.Key == DefaultReaderKey);
}
