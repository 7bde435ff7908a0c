using Blazored.LocalStorage;
using System.Text.Json;

using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// Browser-backed <see cref="IReadingPositionStore"/>; holds the position as
/// one JSON object under a single LocalStorage key.
/// </summary>
public sealed class ReadingPositionStore : IReadingPositionStore
{
    private readonly ILocalStorageService _localStorage;
    private const string Key = "Reader_Position";

    public ReadingPositionStore(ILocalStorageService localStorage) =>
        _localStorage = localStorage;

    /// <inheritdoc />
    public async Task<ReadingPosition?> GetAsync()
    {
        try
        {
            // Returns null when the key was never written.
            return await _localStorage.GetItemAsync<ReadingPosition>(Key);
        }
        catch (Exception exc) when (exc is InvalidOperationException or JsonException)
        {
            // No client context (prerender) or corrupt data: behave as if
            // nothing was ever saved.
            return null;
        }
    }

    /// <inheritdoc />
    public async Task SaveAsync(ReadingPosition position)
    {
        // Null is rejected up front so it is never stored as the saved position.
        ArgumentNullException.ThrowIfNull(position);

        try
        {
            // Overwrites any earlier position; only the latest one is kept.
            await _localStorage.SetItemAsync(Key, position);
        }
        catch (InvalidOperationException)
        {
            // Safari private mode and other no-storage contexts: the
            // position is simply not persisted.
        }
    }
}
