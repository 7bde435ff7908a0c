// Stand-in for the BlazorApplicationInsights package (Application Insights telemetry for Blazor),
// which is not served here. It keeps the configuration and the telemetry initialisers it is given
// and sends nothing.
using BlazorApplicationInsights.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorApplicationInsights
{
    public sealed class ApplicationInsightsInitConfig
    {
        public string? ConnectionString { get; set; }
    }

    public interface IApplicationInsights
    {
        Task AddTelemetryInitializer(TelemetryItem telemetryItem);
    }

    public sealed class ApplicationInsights(ApplicationInsightsInitConfig config) : IApplicationInsights
    {
        private readonly List<TelemetryItem> _initializers = [];

        public ApplicationInsightsInitConfig Config { get; } = config;

        public IReadOnlyList<TelemetryItem> Initializers => _initializers;

        public Task AddTelemetryInitializer(TelemetryItem telemetryItem)
        {
            _initializers.Add(telemetryItem);
            return Task.CompletedTask;
        }
    }

    public static class ApplicationInsightsServices
    {
        /// <summary>
        /// Registers one <see cref="IApplicationInsights"/>; the configuration and the initialiser
        /// run when it is first resolved.
        /// </summary>
        public static IServiceCollection AddBlazorApplicationInsights(
            this IServiceCollection services,
            Action<ApplicationInsightsInitConfig>? config = null,
            Func<IApplicationInsights, Task>? onInsightsInit = null)
        {
            services.AddSingleton<IApplicationInsights>(_ =>
            {
                var initConfig = new ApplicationInsightsInitConfig();
                config?.Invoke(initConfig);
                var insights = new ApplicationInsights(initConfig);
                onInsightsInit?.Invoke(insights).GetAwaiter().GetResult();
                return insights;
            });
            return services;
        }
    }
}

namespace BlazorApplicationInsights.Models
{
    public sealed class TelemetryItem
    {
        public Dictionary<string, object>? Tags { get; set; }
    }
}
