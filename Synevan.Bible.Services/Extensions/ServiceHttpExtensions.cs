using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.Common.AuthHandlers;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.Services.Catalogue;
using System;
using System.Net.Http;

namespace Synevan.Bible.Services.Extensions
{
    public static class ServiceHttpExtensions
    {
        // Registers the named HTTP clients - the app API client with its base address and, when
        // configured, its CORS headers, and the collections client.
        public static IServiceCollection RegisterHttpClients(this IServiceCollection services)
        {
            var configureClient = (HttpClient client) =>
            {
                // The Uri constructor throws when "rbaApi:Url" is missing or not an absolute URL,
                // at the time the client is first created.
                client.BaseAddress = new Uri(SettingProvider.Configuration["rbaApi:Url"]);

                var allowCors = SettingProvider.Configuration["rbaApi:AllowCors"];

                // Only a value that parses as true adds the headers; a missing or unparsable value
                // leaves them off.
                if (bool.TryParse(allowCors, out var allowCorsValue) && allowCorsValue)
                {
                    client.DefaultRequestHeaders.Add("Access-Control-Allow-Origin", "*");
                    client.DefaultRequestHeaders.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                }
            };

            services.AddHttpClient("rbaApi", configureClient);

			// The named client for the curated collections, with no base address or headers of its own
			services.AddHttpClient(CollectionClient.HttpClientName);

            // Transient, so each client pipeline that uses the handler gets its own instance.
            services.AddTransient<FcbhApiAuthorizationMessageHandler>();
            return services;
        }
    }
}
