/*
 * Gzip compression for strings and byte arrays, with strings encoded as UTF-8. Compress and
 * Decompress only add the text encoding around CompressBytes and DecompressBytes, which do the
 * work with in-memory streams.
 */
using System.IO;
using System.Text;
using GZip = System.IO.Compression.GZipStream;
using CompressionMode = System.IO.Compression.CompressionMode;
using CompressionLevel = System.IO.Compression.CompressionLevel;

namespace Velvizo.ModelerEngine.Common
{
    /// <summary>
    /// Implements compress and decompress routines.
    /// </summary>
    public static class Compression
    {
        /// <summary>
        /// Decompress a string compressed with GZIP
        /// </summary>
        public static string Decompress(byte[] bytes)
        {
            return Encoding.UTF8.GetString(DecompressBytes(bytes));
        }

        public static byte[] Compress(string str)
        {
            // A null string is compressed as an empty string, so Decompress returns "" for it
            // rather than null.
            return CompressBytes(Encoding.UTF8.GetBytes(str ?? string.Empty));
        }

        public static byte[] DecompressBytes(byte[] bytes)
        {
            using (var output = new MemoryStream())
            {
                using (var decompress = new GZip(new MemoryStream(bytes), CompressionMode.Decompress))
                {
                    decompress.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        public static byte[] CompressBytes(byte[] bytes)
        {
            var ms = new MemoryStream();
            using (MemoryStream srcMs = new MemoryStream(bytes))
            {
                var csStream = new GZip(ms, CompressionLevel.Fastest);
                srcMs.CopyTo(csStream);
                // Closing the gzip stream writes its final block and footer into ms; reading ms
                // before this would give truncated data. ToArray still works after ms is closed
                // along with it.
                csStream.Close();
                return ms.ToArray();
            }
        }
    }
}
