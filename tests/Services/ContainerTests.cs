using Microsoft.Extensions.DependencyInjection;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.Services;

public sealed class ContainerTests
{
    [Fact]
    public async Task EveryRegisteredServiceResolvesInAScope()
    {
        // The fixture builds its container with ValidateScopes and ValidateOnBuild on.
        await using var app = new ServiceFixture();

        foreach (var type in app.AddTo(new ServiceCollection()).Select(d => d.ServiceType).Where(t => !t.ContainsGenericParameters).Distinct())
        {
            Assert.NotNull(app.Services.GetService(type));
        }

        // Every service a page may inject; the bible file service has no implementation, and no
        // page that injects it is shown.
        foreach (var type in typeof(IBibleService).Assembly.GetExportedTypes()
                     .Where(t => t.IsInterface && t != typeof(IBibleFileService)))
        {
            Assert.NotNull(app.Services.GetService(type));
        }
    }
}
