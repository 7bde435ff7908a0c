/*
 * Registers the app's own services, grouped by area, then Blazored local storage, MudBlazor with
 * its snackbar defaults, and the Syncfusion components. Every domain service here is scoped, so
 * one instance is shared within each DI scope. The Syncfusion license is registered only when a
 * key is configured, and that happens before the Syncfusion components are added.
 */
using Blazored.LocalStorage;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Synevan.Bible.Common.Settings;
using MudBlazor;
using Syncfusion.Blazor;
using Syncfusion.Licensing;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Platform;
using Synevan.Bible.Services.Bibles;
using Synevan.Bible.Services.Catalogue;
using Synevan.Bible.Services.Artwork;
using Synevan.Bible.Services.Reading;
using Synevan.Bible.Services.Stories;
using Synevan.Bible.Services.Study;
using Synevan.Bible.Services.Search;

namespace Synevan.Bible.Services.Extensions
{
    public static class ServiceServicesExtensions
    {
        public static IServiceCollection RegisterServices(this IServiceCollection services)
        {
            // Platform services
            services.AddScoped<INotificationService, NotificationService>();
            services.AddScoped<ILayoutService, LayoutService>();
	        services.AddScoped<IBibleService, BibleService>();

	        // Catalogue services
	        services.AddScoped<ICollectionClient, CollectionClient>();
	        services.AddScoped<ICatalogueService, CatalogueService>();
	        // TranslationStore is registered as its concrete type with no interface, so consumers
	        // must depend on the class itself.
	        services.AddScoped<TranslationStore>();
	        services.AddScoped<IPackService, PackService>();

	        // Reading services
	        services.AddScoped<IBibleReader, BibleReader>();
	        services.AddScoped<IReadingPositionStore, ReadingPositionStore>();
	        services.AddScoped<IReadingHistoryStore, ReadingHistoryStore>();
	        services.AddScoped<IDailyVerseService, DailyVerseService>();

	        // Story services
	        services.AddScoped<IStoryService, StoryService>();
	        services.AddScoped<IArtworkService, ArtworkService>();

	        // Annotation services
	        services.AddScoped<IMarkStore, MarkStore>();

	        // Study services
	        services.AddScoped<IVerseStudyService, VerseStudyService>();

	        // Search services
	        services.AddScoped<ISearchService, SearchService>();

            // LayoutService takes ILocalStorageService through its constructor, and this call is
            // what registers that service.
            services.AddBlazoredLocalStorage();

            services.AddMudServices(config =>
            {
                config.SnackbarConfiguration.PositionClass = Defaults.Classes.Position.BottomCenter;
                // Duplicates are allowed, so raising the same message twice shows two snackbars.
                config.SnackbarConfiguration.PreventDuplicates = false;
                config.SnackbarConfiguration.NewestOnTop = true;
                config.SnackbarConfiguration.ShowCloseIcon = true;
                config.SnackbarConfiguration.ClearAfterNavigation = false;
                // Durations are in milliseconds: each snackbar stays visible for 5 seconds, with
                // half-second show and hide transitions.
                config.SnackbarConfiguration.VisibleStateDuration = 5000;
                config.SnackbarConfiguration.HideTransitionDuration = 500;
                config.SnackbarConfiguration.ShowTransitionDuration = 500;
                config.SnackbarConfiguration.SnackbarVariant = Variant.Filled;
            });

			var syncFusion = SettingProvider.Configuration["SyncFusion"];
			// The key comes from the top-level SyncFusion setting. A missing, empty or
			// whitespace-only value skips registration without error, and the components are still
			// added below.
			if (!string.IsNullOrWhiteSpace(syncFusion)){
				SyncfusionLicenseProvider.RegisterLicense(syncFusion);
			}

            services.AddSyncfusionBlazor();
            return services;
        }
    }
}
