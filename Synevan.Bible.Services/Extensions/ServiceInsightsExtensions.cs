/*
 * Registers Blazor Application Insights, reading the connection string from configuration and
 * adding a telemetry initializer built from the caller's app name and platform, then returns the
 * collection so further registrations can be chained.
 */
using BlazorApplicationInsights;
using BlazorApplicationInsights.Models;
using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.Common.Settings;
using System.Collections.Generic;

namespace Synevan.Bible.Services.Extensions
{
    public static class ServiceInsightsExtensions
    {
        /// <summary>
        /// A null appName gives an empty role, and the role instance then begins with a space, so
        /// null and "Web" give " Web".
        /// </summary>
        public static IServiceCollection RegisterInsights(this IServiceCollection services, string appName, string platform)
        {
            services.AddBlazorApplicationInsights(config =>
            {
                config.ConnectionString = SettingProvider.Configuration["InsightsConnectionString"];
            },
            async (applicationInsights) =>
            {
                // Tags every telemetry item with the app name as the role and "name platform" as
                // the role instance.
                var telemetryItem = new TelemetryItem()
                {
                    Tags = new Dictionary<string, object>()
                    {
                        { "ai.cloud.role", appName ?? "" },
                        { "ai.cloud.roleInstance", appName + " " + platform },
                    }
                };

                await applicationInsights.AddTelemetryInitializer(telemetryItem);

            }
            );
            return services;
        }
    }
}
