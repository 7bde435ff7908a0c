/*
 * Requests manifest.json under the OpenApi BaseRoute through the base string helper. The text is
 * discarded and any exception is logged, not passed on.
 */
using Blazored.LocalStorage;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Base;

namespace Synevan.Bible.Services.Bibles;

public class BibleService : BaseHttpService<BibleService>, IBibleService
{
    /// <summary>
    /// The settings are kept under "Setting_Bible"; the client and ApiSetting both come from
    /// "OpenApi".
    /// </summary>
    public BibleService(
        ILogger<BibleService> logger
        , IHttpClientFactory httpClientFactory
        , IOptionsSnapshot<ApiSetting> options
        , ILocalStorageService localStorage
        , IOptions<StateSetting> stateOptions)
        : base(logger, httpClientFactory, options, localStorage, stateOptions, "Setting_Bible", "OpenApi") { }

    public async Task GetManifest()
    {
        try
        {
            await GetStringData(Config.BaseRoute+"/manifest.json");
        }
        catch (Exception e)
        {
            Logger.LogError(e, "{Method} :: Error", "GetManifest");
        }
    }
}
