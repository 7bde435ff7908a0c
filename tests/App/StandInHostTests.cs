using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Synevan.Bible.Tests.App;

/// <summary>The start command's two stand-ins, each started from its build on a free loopback port.</summary>
public class StandInHostTests
{
    [Fact]
    public async Task TheWebViewHostAnswersItsStartPageWithMainAndTheAssetsItLoads()
    {
        // A fresh temp folder is passed as the host's data folder and removed once every check has
        // passed.
        var data = Directory.CreateTempSubdirectory("synevan-host-");
        await using var host = await Started("WebViewHost", "--DataFolder", data.FullName);

        var page = await host.Client.GetStringAsync("/");

        // Main is not prerendered: the page holds only its marker at <app> until the circuit is live.
        Assert.Matches(@"<app><!--Blazor:\{""type"":""server""", page);
        // Every href or src ending in .css or .js is requested relative to the host's base
        // address, and each must answer with a success status.
        foreach (var asset in Regex.Matches(page, @"(?:href|src)=""([^""]+\.(?:css|js))""").Select(m => m.Groups[1].Value))
        {
            var response = await host.Client.GetAsync(asset);
            Assert.True(response.IsSuccessStatusCode, $"{asset}: {response.StatusCode}");
        }
        data.Delete(recursive: true);
    }

    [Fact]
    public async Task TheContentServerAnswersTheManifest()
    {
        await using var server = await Started("ContentServer");

        using var response = await server.Client.GetAsync("manifest.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.NotNull(response.Headers.ETag);
        Assert.Contains("\"bibles\"", await response.Content.ReadAsStringAsync());
    }

    private static async Task<StandIn> Started(string name, params string[] args)
    {
        // tests/bin/<Configuration>/net10.0/ -> stubs/<name>/bin/<Configuration>/net10.0/<name>.dll
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // With output at tests/bin/Debug/net10.0, Parent.Name is Debug and Name is net10.0. Four
        // parent steps reach the folder holding tests, giving
        // stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll. The trailing separator was
        // trimmed so that Name is not empty.
        var dll = Path.GetFullPath(Path.Combine(output.FullName, "../../../../stubs", name, "bin", output.Parent!.Name, output.Name, name + ".dll"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { dll, "--urls", $"http://127.0.0.1:{port}" }.Concat(args))
        {
            start.ArgumentList.Add(arg);
        }
        var standIn = new StandIn(Process.Start(start)!, new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(10) });
        // Empty handlers plus asynchronous reads keep the redirected output and error streams
        // drained, so the child does not block on a full pipe.
        standIn.Process.OutputDataReceived += (_, _) => { };
        standIn.Process.ErrorDataReceived += (_, _) => { };
        standIn.Process.BeginOutputReadLine();
        standIn.Process.BeginErrorReadLine();

        for (var until = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(200))
        {
            try
            {
                (await standIn.Client.GetAsync("/")).Dispose();
                return standIn;
            }
            catch (HttpRequestException) when (DateTime.UtcNow < until && !standIn.Process.HasExited)
            {
            }
            catch
            {
                await standIn.DisposeAsync();
                throw;
            }
        }
    }

    private sealed record StandIn(Process Process, HttpClient Client) : IAsyncDisposable
    {
        /// <summary>
        /// Closes the client, kills the whole process tree and waits for exit before releasing the
        /// Process handle.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Client.Dispose();
            Process.Kill(entireProcessTree: true);
            await Process.WaitForExitAsync();
            Process.Dispose();
        }
    }
}
