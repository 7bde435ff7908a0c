namespace Synevan.Bible.Common.Constants;

/// <summary>Constants shared by the Bible stores; the providers still keep their own names.</summary>
public static class BibleConstants
{
}
