using Bunit;

namespace Synevan.Bible.Tests.Support;

/// <summary>A bUnit context over the services of a <see cref="ServiceFixture"/>, one of each per test.</summary>
public abstract class ScreenContext : IAsyncLifetime
{
    protected readonly ServiceFixture _app = new();
    protected readonly BunitContext _context = new();

    protected ScreenContext()
    {
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        _app.AddTo(_context.Services);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // xunit 2 disposes a test class through IAsyncLifetime or IDisposable, not IAsyncDisposable.
    public async Task DisposeAsync()
    {
        await _context.DisposeAsync();
        await _app.DisposeAsync();
    }
}
