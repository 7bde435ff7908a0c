// Stand-in for the Syncfusion.Blazor package, which is not served here. No Syncfusion component is
// used by the app, so adding its services adds nothing.
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor;

public static class SyncfusionBlazorServices
{
    public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services) => services;
}
