/*
 * Binds the BibleClientConfig section of the shared configuration to BibleClientConfig, so
 * consumers can read it through IOptions.
 */
using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Configs;

namespace Synevan.Bible.Services.Extensions
{
    public static class ServiceConfigExtensions
    {
        public static IServiceCollection RegisterConfig(this IServiceCollection services)
        {
            services.Configure<BibleClientConfig>(SettingProvider.Configuration.GetSection(nameof(BibleClientConfig)));
            return services;
        }
    }
}
