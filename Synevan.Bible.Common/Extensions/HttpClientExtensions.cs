using Synevan.Bible.Common.Exceptions;

using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Synevan.Bible.Common.Extensions;

/// <summary>
/// Every public helper here logs and swallows failures unless throwError is true, in which case the
/// original exception is rethrown unchanged.
/// </summary>
public static class HttpClientExtensions
{
    /// <summary>
    /// Post JSON data from the specified HttpClient.
    /// </summary>
    /// <typeparam name="TResult">The type of the result to be returned from the call.</typeparam>
    /// <param name="client">The HttpClient in which the post operation will be performed</param>
    /// <param name="route">The route associated with the post operation.</param>
    /// <param name="throwError">Specify if exception needs to be raised. By default its false</param>
    /// <param name="payload">The payload form data to be posted in the HTTP call</param>
    /// <param name="logger">ILogger implementation to be used for Logging.</param>
    /// <param name="cancellationToken">The cancellation token that can be used to cancel the call.</param>
    /// <returns>The <see cref="Task"/> representing the asynchronous operation of posting form data. The task result contains the deserialized <see cref="TResult"/> from the response body.</returns>
    public static async Task<TResult> PostJsonData<TResult>(this HttpClient client, string route, string payload, bool throwError = false, ILogger logger = default, CancellationToken cancellationToken = default, JsonSerializerOptions options = null)
    {
        try
        {
            logger?.LogDebug("PostJsonData :: Start");

            ArgumentNullException.ThrowIfNull(client, nameof(client));

            var data = new StringContent(payload, Encoding.UTF8, "application/json");

            using (var httpResponse = await client.PostAsync(route, data, cancellationToken))
            {
                return await ProcessHttpResponse<TResult>("post", route, httpResponse, options, logger, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // Argument errors, transport errors, cancellation and ApiException from a failed
            // status all land here, so callers cannot tell a failed call from an empty result when
            // throwError is false.
            logger?.LogError(ex, "{Method} : Error", nameof(PostJsonData));

            if (throwError) throw;
        }
        finally
        {
            logger?.LogDebug("PostJsonData :: End");
        }

        // Reached only after a swallowed exception; for reference types this is null, for value
        // types their zero value.
        return default(TResult);
    }

    /// <summary>
    /// Put JSON data by invoking a PUT request on the specified HttpClient and parsing the response.
    /// </summary>
    /// <typeparam name="TResult">The type of the result to be returned from the call.</typeparam>
    /// <param name="client">The HttpClient used to make the request.</param>
    /// <param name="route">The route or URI where the request should be sent.</param>
    /// <param name="throwError">Specify if exception needs to be raised. By default its false</param>
    /// <param name="payload">The payload form data to be posted in the HTTP call</param>
    /// <param name="logger">ILogger implementation to be used for Logging.</param>
    /// <param name="cancellationToken">An optional token to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation, containing the parsed response data of type <typeparamref name="TResult" />, or
    /// <c>null</c> if the request fails or the response cannot be parsed.</returns>
    public static async Task<TResult> PutJsonData<TResult>(this HttpClient client, string route, string payload, bool throwError = false, ILogger logger = default, CancellationToken cancellationToken = default, JsonSerializerOptions options = null)
    {
        try
        {
            logger?.LogDebug("PutJsonData :: Start");

            ArgumentNullException.ThrowIfNull(client, nameof(client));

            var data = new StringContent(payload, Encoding.UTF8, "application/json");


            using (var httpResponse = await client.PutAsync(route, data, cancellationToken))
            {
                return await ProcessHttpResponse<TResult>("put", route, httpResponse, options, logger, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "{Method} : Error", nameof(PutJsonData));

            if (throwError) throw;
        }
        finally
        {
            logger?.LogDebug("PutJsonData :: End");
        }

        return default(TResult);
    }

    /// <summary>
    /// Get the string data from the specified HttpClient.
    /// </summary>
    /// <param name="client">The HttpClient in which the get operation will be performed</param>
    /// <param name="route">The route associated with the get operation.</param>
    /// <param name="throwError">Specify if exception needs to be raised. By default its false</param>
    /// <param name="logger">ILogger implementation to be used for Logging.</param>
    /// <param name="cancellationToken">The cancellation token that can be used to cancel the call.</param>
    /// <returns>The json string</returns>
    public static async Task<string> GetStringData(this HttpClient client, string route, bool throwError = false, ILogger logger = default, CancellationToken cancellationToken = default)
    {
        try
        {
            logger?.LogDebug("GetStringData :: Start");

            ArgumentNullException.ThrowIfNull(client, nameof(client));

            // ResponseHeadersRead returns once headers arrive, so the body is still read inside
            // the using block before the response is disposed.
            using (var httpResponse = await client.GetAsync(route, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                // The string branch of ProcessHttpResponse returns the raw body, so no JSON
                // options are needed here.
                return await ProcessHttpResponse<string>("get", route, httpResponse, logger: logger, cancellationToken: cancellationToken);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "{Method} : Error", nameof(GetStringData));

            if (throwError) throw;
        }
        finally
        {
            logger?.LogDebug("GetStringData :: End");
        }

        return default(string);
    }

    /// <summary>
    /// Get the JSON data from the specified HttpClient.
    /// </summary>
    /// <typeparam name="TResult">The type of the result to be returned from the call.</typeparam>
    /// <param name="client">The HttpClient in which the get operation will be performed</param>
    /// <param name="route">The route associated with the get operation.</param>
    /// <param name="throwError">Specify if exception needs to be raised. By default its false</param>
    /// <param name="logger">ILogger implementation to be used for Logging.</param>
    /// <param name="cancellationToken">The cancellation token that can be used to cancel the call.</param>
    /// <returns>The deserialized <see cref="TResult"/> from the response body.</returns>
    /// <exception cref="ApiException">Raised when the call fails and <paramref name="throwError"/> is true.</exception>
    public static async Task<TResult> GetJsonData<TResult>(this HttpClient client, string route, bool throwError = false, ILogger logger = default, CancellationToken cancellationToken = default, JsonSerializerOptions options = null)
    {
        try
        {
            logger?.LogDebug("GetJsonData :: Start");

            ArgumentNullException.ThrowIfNull(client, nameof(client));

            using (var httpResponse = await client.GetAsync(route, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                return await ProcessHttpResponse<TResult>("get", route, httpResponse, options, logger, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "{Method} : Error", nameof(GetJsonData));

            if (throwError) throw;
        }
        finally
        {
            logger?.LogDebug("GetJsonData :: End");
        }

        return default(TResult);
    }

    /// <summary>
    /// Get the file stream asynchronously from the specified HttpClient.
    /// </summary>
    /// <param name="client">The HttpClient in which the get operation will be performed</param>
    /// <param name="route">The route associated with the get operation.</param>
    /// <param name="throwError">Specify if exception needs to be raised. By default its false</param>
    /// <param name="logger">ILogger implementation to be used for Logging.</param>
    /// <param name="cancellationToken">The cancellation token that can be used to cancel the call.</param>
    /// <returns>The asynchronous file stream.</returns>
    public static async Task<Stream> GetStreamData(this HttpClient client, string route, bool throwError = false, ILogger logger = default, CancellationToken cancellationToken = default)
    {
        try
        {
            logger?.LogDebug("GetStreamData :: Start");

            ArgumentNullException.ThrowIfNull(client, nameof(client));

            // The body must be copied out before the response is disposed at the end of this
            // block, since disposing the response closes its content stream.
            using (var httpResponse = await client.GetAsync(route, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                // Unlike the other helpers, a failed status raises HttpRequestException here
                // rather than ApiException, and its error body is not read.
                httpResponse.EnsureSuccessStatusCode();

                var stream = new MemoryStream();
                await httpResponse.Content.CopyToAsync(stream, cancellationToken);
                // Rewinds so the caller reads from the first byte rather than from the end left by
                // the copy.
                stream.Position = 0;

                return stream;
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "{Method} : Error", nameof(GetStreamData));

            if (throwError) throw;
        }
        finally
        {
            logger?.LogDebug("GetStreamData :: End");
        }

        return default(Stream);
    }

    /// <summary>
    /// Returns dynamic so the string branch and the TResult branch share one path; callers convert
    /// the result back to TResult or string at runtime.
    /// </summary>
    private static async Task<dynamic> ProcessHttpResponse<TResult>(string method, string route, HttpResponseMessage httpResponse, JsonSerializerOptions? options = null, ILogger logger = default, CancellationToken cancellationToken = default)
    {
        if (httpResponse.IsSuccessStatusCode)
        {
            // Checked before the content type, so a string request returns the body whatever media
            // type the server sends.
            if (typeof(TResult) == typeof(string))
            {
                return await httpResponse.Content.ReadAsStringAsync(cancellationToken);
            }

            if (httpResponse.Content != null)
            {
                // The media type must equal "application/json" exactly; a type such as
                // "application/problem+json" falls through and yields default.
                if (httpResponse.Content?.Headers?.ContentType?.MediaType == "application/json")
                {
                    logger?.LogDebug("ProcessHttpResponse :: application/json content received");

                    var resultJson = await httpResponse.Content.ReadAsStringAsync(cancellationToken);

                    if (options == null)
                    {
                        // Default options only relax property name casing; callers that need the
                        // converters in this library must pass their own options.
                        options = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true // Enable case-insensitive matching
                        };
                    }

                    try
                    {
                        var result = JsonSerializer.Deserialize<TResult>(resultJson, options);

                        logger?.LogDebug("ProcessHttpResponse :: json deserialize success");

                        return result;
                    }
                    catch (Exception ex)
                    {
                        logger?.LogError(ex, "{Method} : Json Deserialize Error", nameof(ProcessHttpResponse));

                        // The raw body is kept as the inner exception message so it can be
                        // inspected when deserialization fails.
                        throw new ApiException($"Unable {method} data '{route}'", new ApiException(resultJson));
                    }
                }
            }

            logger?.LogDebug("ProcessHttpResponse :: " + httpResponse.Content?.Headers?.ContentType?.MediaType + " received - Ignoring");

            // A successful response whose body is not JSON is treated as empty rather than as an
            // error.
            return default(TResult);
        }
        else
        {
            // The error body is read without the cancellation token, so this read cannot be
            // cancelled.
            var errorResponse = await httpResponse.Content.ReadAsStringAsync();

            // The outer message names the verb and route, and the inner exception carries the
            // server's error body.
            throw new ApiException($"Unable {method} data '{route}'", new ApiException(errorResponse));
        }
    }
}
