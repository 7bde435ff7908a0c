// Stand-in for MAUI's FileSystem (it throws off a device): the app data and cache folders under one
// local data folder, and package files from the host's own folder.
using Microsoft.Maui.Storage;

namespace Synevan.Stubs.WebViewHost;

public class LocalFileSystem(string dataFolder) : IFileSystem
{
    public string AppDataDirectory { get; } = Directory.CreateDirectory(dataFolder).FullName;

    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}
