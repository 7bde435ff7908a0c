/*
 * Builds the MAUI app. It registers three bundled fonts, reads JSON settings embedded in the
 * assembly, merges them into the app configuration, and then chains the service registrations
 * before building. MainPage only wires up its XAML markup.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.App.Extensions;
using Synevan.Bible.App.UI;
using Synevan.Bible.Services.Extensions;

namespace Synevan.Bible.App
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }

    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that markup uses to refer to the font file.
                    fonts.AddFont("fa-solid-900.ttf", "FontAwesome");
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-SemiBold.ttf", "OpenSansSemiBold");
                });

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // A resource that is not embedded yields null and is dropped by OfType, so a missing
            // production file is tolerated. Later sources override earlier ones, so production
            // values win.
            var streams = new[] { "appsettings.json", "appsettings.Production.json" }
                .Select(name => assembly.GetManifestResourceStream($"Synevan.Bible.App.Maui.{name}"))
                .OfType<Stream>()
                .ToList();

            var settings = new ConfigurationBuilder();
            streams.ForEach(stream => settings.AddJsonStream(stream));
            // The streams are read during Build, so they can only be disposed after it.
            var config = settings.Build();
            streams.ForEach(stream => stream.Dispose());
            // Merging before the registrations lets those extension methods read these settings.
            builder.Configuration.AddConfiguration(config);

            builder.RegisterCore();
            builder.Services
                .RegisterConfig()
                .RegisterAuthentication()
                .RegisterHttpClients()
                .RegisterInsights("rab", nameof(App))
                .RegisterServices()
                .RegisterPlatformServices();

            return builder.Build();
        }
    }
}
