/*
 * Gives derived services an HttpClient and its ApiSetting, both chosen by one client name, on top
 * of the local-storage base class. The JSON, string and stream helpers pass the call to HttpClient
 * extension methods together with this service's logger and the throwError flag. GetXmlData builds
 * on GetStringData and deserializes the returned text into TResult with XmlSerializer. When an
 * error is caught it is logged and null is returned, unless throwError is set.
 */
using Blazored.LocalStorage;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.Common.Extensions;
using System.Text;
using System.Xml.Serialization;

namespace Synevan.Bible.Services.Base;

public abstract class BaseHttpService<TService> : BaseStorageService<TService>
    where TService : class
{
    protected BaseHttpService(
        ILogger<TService> logger
        , IHttpClientFactory httpClientFactory
        , IOptionsSnapshot<ApiSetting> options
        , ILocalStorageService localStorage
        , IOptions<StateSetting> stateOptions
        , string settingsKey
        , string clientName = "Api")
        : base(logger, localStorage, stateOptions, settingsKey)
    {
        ArgumentNullException.ThrowIfNull(httpClientFactory);
        ArgumentNullException.ThrowIfNull(options);

        // The same clientName selects both the registered HttpClient and the named ApiSetting, so
        // the client and its settings always match.
        Client = httpClientFactory.CreateClient(clientName);
        Config = options.Get(clientName);
    }

    protected HttpClient Client { get; }

    protected ApiSetting Config { get; }

    protected Task<TResult> GetJsonData<TResult>(string route, bool throwError = false, CancellationToken cancellationToken = default)
        => Client.GetJsonData<TResult>(route, throwError, Logger, cancellationToken);

    protected Task<TResult> PostJsonData<TResult>(
        string route,
        string payload,
        bool throwError = false,
        CancellationToken cancellationToken = default)
        => Client.PostJsonData<TResult>(route, payload, throwError, Logger, cancellationToken);

    protected Task<TResult> PutJsonData<TResult>(
        string route,
        string payload,
        bool throwError = false,
        CancellationToken cancellationToken = default)
        => Client.PutJsonData<TResult>(route, payload, throwError, Logger, cancellationToken);

    protected Task<Stream> GetStreamData(string route, bool throwError = false, CancellationToken cancellationToken = default)
        => Client.GetStreamData(route, throwError, Logger, cancellationToken);

    protected Task<string> GetStringData(string route, bool throwError = false, CancellationToken cancellationToken = default)
        => Client.GetStringData(route, throwError, Logger, cancellationToken);

    protected async Task<TResult?> GetXmlData<TResult>(
        string route
        , bool isEncrypted = false
        , bool throwError = false
        , CancellationToken cancellationToken = default) where TResult : class
    {
        try
        {
            Logger.LogDebug("GetXmlData :: Start");

            var content = await GetStringData(route, throwError, cancellationToken);

            if (content is not null)
            {
                // The text is turned back into UTF-8 bytes so that XmlSerializer can read it from
                // a MemoryStream.
                var bytes = Encoding.UTF8.GetBytes(content);

                using var stream = new MemoryStream(bytes);

                var serializer = new XmlSerializer(typeof(TResult));

                if (serializer is not null)
                {
                    // The "as" cast gives null, instead of an exception, when the deserialized
                    // object is not a TResult.
                    return serializer.Deserialize(stream) as TResult;
                }
            }
        }
        catch (Exception exc)
        {
            Logger.LogError(exc, "{Method} :: Error", "GetXmlData");
            // "throw;" rethrows with the original stack trace; otherwise control falls through to
            // return null.
            if (throwError) throw;

        }
        finally
        {
            Logger.LogDebug("GetXmlData :: End");
        }
        // Reached when the content was null or when an error was caught and not rethrown.
        return null;
    }
}
