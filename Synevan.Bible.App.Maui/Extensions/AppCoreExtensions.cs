using Synevan.Bible.Common.Settings;

namespace Synevan.Bible.App.Extensions
{
    public static class AppCoreExtensions
    {
        /// <summary>
        /// Sets up the app, its BlazorWebView and the static settings and version that the Register
        /// calls and the screens read, so it runs before them.
        /// </summary>
        public static MauiAppBuilder RegisterCore(this MauiAppBuilder builder)
        {
            builder.UseMauiApp<App>();
            builder.Services.AddMauiBlazorWebView();

            SettingProvider.Initialize(builder.Configuration);
            AppVersion.Initialize(typeof(App).Assembly);

            return builder;
        }
    }
}
