namespace CYNOTIA.Mgr.Services.Documents
{
    /// <summary>
    /// File system backend of IDocumentBlobStore: each upload is written as a new file under the
    /// configured base directory, in a folder named after the document, and its <c>DataUrl</c> is
    /// the file's <c>file://</c> URI. A new file per upload keeps the previous blob in place until
    /// the document service removes it as an orphan.
    /// </summary>
    public class DocumentBlobStore : IDocumentBlobStore
    {
        private readonly string _baseDirectory;

        public DocumentBlobStore(string baseDirectory)
        {
            if (string.IsNullOrWhiteSpace(baseDirectory))
            {
                throw new ArgumentException("A base directory is required.", nameof(baseDirectory));
            }

            _baseDirectory = Path.GetFullPath(baseDirectory);
        }

        public async Task<string> UploadAsync(Guid documentId, byte[] data, string? fileExtension)
        {
            string extension = string.IsNullOrWhiteSpace(fileExtension)
                ? string.Empty
                : "." + fileExtension.Trim().TrimStart('.');

            string directory = Path.Combine(_baseDirectory, documentId.ToString("N"));
            Directory.CreateDirectory(directory);

            string path = Path.Combine(directory, Guid.CreateVersion7().ToString("N") + extension);
            await File.WriteAllBytesAsync(path, data).ConfigureAwait(false);

            return new Uri(path).AbsoluteUri;
        }

        public async Task<byte[]> DownloadAsync(string dataUrl)
        {
            string path = ResolvePath(dataUrl)
                ?? throw new ArgumentException($"Unrecognized document data URL '{dataUrl}'.", nameof(dataUrl));

            return await File.ReadAllBytesAsync(path).ConfigureAwait(false);
        }

        /// <summary>
        /// A URL this store did not hand out, or a file already gone, is left alone.
        /// </summary>
        public Task DeleteAsync(string dataUrl)
        {
            string? path = ResolvePath(dataUrl);

            if (path != null && File.Exists(path))
            {
                File.Delete(path);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The local path of a <c>file://</c> URL inside the base directory; null for anything else.
        /// </summary>
        private string? ResolvePath(string? dataUrl)
        {
            if (string.IsNullOrWhiteSpace(dataUrl)
                || !Uri.TryCreate(dataUrl, UriKind.Absolute, out var uri)
                || !uri.IsFile)
            {
                return null;
            }

            string path = Path.GetFullPath(uri.LocalPath);

            return path.StartsWith(_baseDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                ? path
                : null;
        }
    }
}
