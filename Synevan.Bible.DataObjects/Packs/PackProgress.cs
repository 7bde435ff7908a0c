namespace Synevan.Bible.DataObjects.Packs;

/// <summary>A progress report while a pack is downloaded and installed — enough for a "Downloading <b>Psalms</b>… 12/39"
/// and a determinate progress bar.</summary>
/// <param name="Done">Books installed so far.</param>
/// <param name="Total">Books the pack contains.</param>
/// <param name="Book">The book currently being processed.</param>
public sealed record PackProgress(int Done, int Total, string Book)
{
    /// <summary>Completed fraction; 1 when there is nothing to do.</summary>
    public double Fraction => Total == 0 ? 1d : (double)Done / Total;
}
