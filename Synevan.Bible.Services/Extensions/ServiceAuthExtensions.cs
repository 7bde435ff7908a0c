/*
 * Sets up client-side sign-in. It registers the API authorization message handler per scope, one
 * shared User instance, and MSAL authentication configured from the Api section of the settings
 * read through SettingProvider.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.Common.AuthHandlers;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Auth;
using System.Net.Http;

namespace Synevan.Bible.Services.Extensions
{
    public static class ServiceAuthExtensions
    {
        public static IServiceCollection RegisterAuthentication(this IServiceCollection services)
        {
            services.AddScoped<ApiAuthorizationMessageHandler>();

            // A singleton, so every component and service that asks for User gets the same object
            // for the whole app lifetime.
            services.AddSingleton<User>();

            services.AddMsalAuthentication(options =>
            {
                SettingProvider.Configuration.Bind("Api:AzureAdB2C", options.ProviderOptions.Authentication);

                var scope = SettingProvider.Configuration.GetSection("Api")["DefaultScope"];
                // If Api:DefaultScope is missing or empty, no default access-token scope is added,
                // rather than an empty scope string.
                if (!string.IsNullOrEmpty(scope))
                {
                    options.ProviderOptions.DefaultAccessTokenScopes.Add(scope);
                }

                options.ProviderOptions.Authentication.PostLogoutRedirectUri = "/logged-out";

                // Use redirect instead of popup for login
                options.ProviderOptions.LoginMode = "redirect";
            });
            return services;
        }
    }
}
