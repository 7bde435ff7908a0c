using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Bibles;
using Synevan.Bible.Services.Platform;
using Synevan.Bible.Services.Providers;

namespace Synevan.Bible.App.Extensions
{
    public static class AppPlatformExtensions
    {
        /// <summary>
        /// Registers what this host supplies to the shared services: the platform, the local
        /// storage over the app data folder, and the protected chapter cache.
        /// </summary>
        public static IServiceCollection RegisterPlatformServices(this IServiceCollection services)
        {
            // MAUI's FileSystem only works on a device, so a host that runs elsewhere registers its
            // own IFileSystem first and this one is skipped.
            services.TryAddSingleton<IFileSystem>(_ => FileSystem.Current);

            services.AddSingleton<IPlatformService, MauiPlatformService>();
            services.AddScoped<IBibleStorageProvider>(provider => new BibleFileProvider(
                provider.GetRequiredService<ILogger<BibleFileProvider>>(),
                provider.GetRequiredService<IFileSystem>().AppDataDirectory));

            services.AddDataProtection();
            services.AddScoped<BibleStorageService>();

            return services;
        }
    }
}
