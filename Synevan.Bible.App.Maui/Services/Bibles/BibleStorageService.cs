using Microsoft.AspNetCore.DataProtection;
using Microsoft.Maui.Storage;

namespace Synevan.Bible.Services.Bibles
{
    public class BibleStorageService
    {
        /// <summary>
        /// Protect and Unprotect must use the same purpose. Changing this string makes every
        /// previously cached chapter fail to decrypt.
        /// </summary>
        private const string ProtectorPurpose = "Synevan.Bible.Chapters";
        private readonly IDataProtector _protector;
        private readonly DirectoryInfo _directory;

        public BibleStorageService(IDataProtectionProvider provider)
        {
            ArgumentNullException.ThrowIfNull(provider, nameof(provider));

            _protector = provider.CreateProtector(ProtectorPurpose);

            // CreateDirectory returns the existing folder when it is already there, so repeated
            // construction is harmless.
            _directory = Directory.CreateDirectory(Path.Combine(FileSystem.Current.CacheDirectory, ".bibles", "text"));
            _directory.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
        }

        public async Task WriteChapter(string bibleId, string chapterName, string content)
        {
            var filePath = Path.Combine(_directory.FullName, bibleId, "chapters", chapterName);

            // Each write creates the bibleId/chapters folders on demand. File.Create then
            // overwrites any earlier copy of that chapter.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            await using var outputStream = File.Create(filePath);
            await using var writer = new StreamWriter(outputStream);
            await writer.WriteAsync(_protector.Protect(content));
        }

        public async Task<string> ReadChapter(string bibleId, string chapterName)
        {
            var filePath = Path.Combine(_directory.FullName, bibleId, "chapters", chapterName);
            // A chapter that was never written throws FileNotFoundException here rather than
            // returning null.
            using var fileStream = File.OpenRead(filePath);
            using var reader = new StreamReader(fileStream);
            var encrypted = await reader.ReadToEndAsync();
            // Unprotect throws if the file was altered or the key is no longer available.
            return _protector.Unprotect(encrypted);
        }
    }
}
