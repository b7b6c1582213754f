/*
 * Turns a Base64 string or raw bytes back into an object of type T. It gunzips the bytes and runs
 * BinaryFormatter over the result. ReadFromString only decodes the Base64 and hands off to
 * ReadFromBinary, which always calls the static Decompress first. When the payload decompresses to
 * zero bytes, default(T) is returned without attempting deserialization.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velvizo.Execution.Persistence
{
    public sealed class BytecodeReader<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T ReadFromString(string buffer)
        {
            return ReadFromBinary(Convert.FromBase64String(buffer));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T ReadFromBinary(byte[] compressed)
        {
            var buffer = Decompress(compressed);
            // BinaryFormatter throws on an empty stream, so an empty payload returns default(T)
            // instead, which is null for reference types.
            if (buffer.Length == 0)
                return default(T);
            using (var inStream = new MemoryStream(buffer))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                // The cast throws InvalidCastException if the root of the deserialized graph is
                // not a T.
                return (T)binaryFormatter.Deserialize(inStream);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] Decompress(byte[] data)
        {
            using (GZipStream gzs = new GZipStream(new MemoryStream(data),
                                                                   CompressionMode.Decompress))
            {
                using (MemoryStream dataStream = new MemoryStream())
                {
                    // CopyTo drains the gzip stream to its end, so the whole decompressed payload
                    // sits in memory before ToArray copies it out.
                    gzs.CopyTo(dataStream);
                    return dataStream.ToArray();
                }
            }
        }
    }
}
