using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.Interfaces.Services;
using Blazored.LocalStorage;
using Microsoft.Extensions.Options;

namespace Synevan.Bible.Services.Base;

/// <summary>
/// Abstract base class for services that hold a logger.
/// </summary>
public abstract class BaseService(ILogger logger)
{
    protected ILogger Logger { get; } = logger;
}

/// <summary>
/// Only narrows the logger to the service's own category; it adds no members.
/// </summary>
public abstract class BaseService<TService>(ILogger<TService> logger)
    : BaseService(logger) where TService : class
{
}

/// <summary>
/// Holds the browser storage used for one service's settings, keyed by the name each subclass
/// passes.
/// </summary>
public abstract class BaseStorageService<TService> where TService : class
{
    protected BaseStorageService(
        ILogger<TService> logger
        , ILocalStorageService localStorage
        , IOptions<StateSetting> stateOptions
        ,string settingsKey)
    {
        ArgumentNullException.ThrowIfNull(logger);
        ArgumentNullException.ThrowIfNull(localStorage);
        ArgumentNullException.ThrowIfNull(stateOptions);

        Logger = logger;
        LocalStorage = localStorage;
        SettingsKey = settingsKey;
        StateConfig = stateOptions.Value;
        // Copied at construction, so a subclass may turn autosave off for this instance without
        // touching the shared settings.
        AutoSave = StateConfig.AutoSave;
    }

    /// <summary>
    /// Get the logger
    /// </summary>
    protected ILogger<TService> Logger { get; }

    /// <summary>
    /// Get the local storage
    /// </summary>
    protected ILocalStorageService LocalStorage { get; }
    /// <summary>
    /// Get the state configuration control parameters
    /// </summary>
    protected StateSetting StateConfig { get; }
    /// <summary>
    /// Get the key the settings are stored under.
    /// </summary>
    protected string SettingsKey { get; }
    /// <summary>
    /// Get or set whether the settings are saved automatically.
    /// </summary>
    protected bool AutoSave { get; set; }
    /// <summary>
    /// Save the settings.
    /// </summary>
    /// <typeparam name="TStateItem">State item, model type.</typeparam>
    /// <param name="settings">Model containing the UI state settings.</param>
    protected async Task<bool> SaveSettings<TStateItem>(TStateItem settings)
    {
        try
        {

            Logger.LogDebug("SaveSettings :: Start");

            await LocalStorageSaveAsync(SettingsKey, settings);

            return true;
        }

        catch (Exception exc)
        {
            Logger.LogError(exc, "SaveSettings :: Error");
            // Non-blocking.
            Logger.LogError(exc.ToString());
        }
        finally
        {
            Logger.LogDebug("SaveSettings  :: End");
        }
        return false;
    }

    protected async Task<string?> LocalStorageGetStringAsync(string key, CancellationToken cancellationToken = default)
    {
        // The key is tested first so that a missing key gives null rather than whatever the
        // storage library returns for an absent item.
        if (await LocalStorage.ContainKeyAsync(key))
        {
            return await LocalStorage.GetItemAsStringAsync(key, cancellationToken);
        }
        return null;
    }
    protected async Task LocalStorageSaveStringAsync(string key, string item, CancellationToken cancellationToken = default)
    {
        await LocalStorage.SetItemAsStringAsync(key, item, cancellationToken);
    }


    protected async Task<TStorageItem?> LocalStorageGetAsync<TStorageItem>(string key, CancellationToken cancellationToken = default)
    {
        // A missing key gives the type's default value, e.g. 0 for an int, which a caller cannot
        // tell apart from a stored 0.
        if (await LocalStorage.ContainKeyAsync(key))
        {
            return await LocalStorage.GetItemAsync<TStorageItem?>(key, cancellationToken);
        }
        return default;
    }
    protected async Task LocalStorageSaveAsync<TStorageItem>(string key, TStorageItem item, CancellationToken cancellationToken = default)
    {
        await LocalStorage.SetItemAsync(key, item, cancellationToken);
    }
}
