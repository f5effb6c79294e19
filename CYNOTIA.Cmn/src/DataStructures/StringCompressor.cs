using System.IO.Compression;
using System.Text;

namespace CYNOTIA.Cmn.DataStructures;

/// <summary>
/// Compress and decompress a UTF8 <see cref="string"/> to bytes.
/// </summary>
public static class StringCompressor
{
    /// <summary>
    /// Compress a <see cref="string"/> to bytes.
    /// </summary>
    public static byte[] Compress(string s)
    {
        // Blank text compresses to no bytes, which Decompress turns into null, so it does not
        // round-trip.
        if (string.IsNullOrWhiteSpace(s))
            return [];  // return empty bytes if input is null, empty, or whitespace

        byte[] compressed = Encoding.UTF8.GetBytes(s);

        using (var ms = new MemoryStream())
        {
            using (var gzipStream = new GZipStream(ms, CompressionLevel.Optimal))
            {
                gzipStream.Write(compressed, 0, compressed.Length);
            }
            // This is read only after the gzip stream is disposed, because disposing writes the
            // final block and footer.
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Decompress from bytes to a UTF8 <see cref="string"/>.
    /// </summary>
    public static string? Decompress(byte[] data)
    {
        // Empty input gives null, matching what Compress returns for blank text.
        if (data.Length == 0)
            return null;

        using (var ms = new MemoryStream(data))
        using (var outputStream = new MemoryStream())
        {
            using (var gzipStream = new GZipStream(ms, CompressionMode.Decompress))
            {
                gzipStream.CopyTo(outputStream);
            }
            return Encoding.UTF8.GetString(outputStream.ToArray());
        }
    }
}
