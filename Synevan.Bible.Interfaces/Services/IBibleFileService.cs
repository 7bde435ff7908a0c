namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The bible files the viewer shows; the viewer uses no member of it.
/// </summary>
public interface IBibleFileService
{
}
