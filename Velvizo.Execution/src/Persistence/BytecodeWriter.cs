/*
 * Serializes the single object captured by the constructor with BinaryFormatter, gzips the bytes
 * and can Base64-encode them. Every call serializes the object's state as it is at that moment.
 * The output has the gzip-then-BinaryFormatter layout that BytecodeReader unpacks.
 */
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velvizo.Execution.Persistence
{
    public sealed class BytecodeWriter<T>
    {
        private readonly T _system;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BytecodeWriter(T system)
        {
            _system = system;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WriteToString()
        {
            return System.Convert.ToBase64String(WriteToBinary());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] WriteToBinary()
        {
            // A null object produces an empty array with no gzip header, so WriteToString then
            // returns an empty string.
            if (_system == null)
                return new byte[0];
            using (var outStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(outStream, _system);
                return Compress(outStream.ToArray());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            GZipStream gzip = new GZipStream(output, CompressionMode.Compress);
            gzip.Write(data, 0, data.Length);
            // Close must come before ToArray, because GZipStream writes its final block and footer
            // only on close. MemoryStream.ToArray still works after the stream is closed.
            gzip.Close();
            return output.ToArray();
        }
    }
}
