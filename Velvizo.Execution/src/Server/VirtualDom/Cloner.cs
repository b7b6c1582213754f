/*
 * Makes a deep copy by serializing source with BinaryFormatter into a memory stream and
 * deserializing it back. T and every object it references must therefore be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velvizo.Execution.Server.VirtualDom
{
    public static class Cloner
    {
        public static T Clone<T>(T source)
        {
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, source);
                // Rewind so deserialization reads from the start of the stream.
                memoryStream.Position = 0;
                return (T)binaryFormatter.Deserialize(memoryStream);
            }
        }
    }
}
