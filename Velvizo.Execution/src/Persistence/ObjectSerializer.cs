using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Persistence
{
    /// <summary>
    /// A serializer/deserializer of generic .NET objects to and from XML strings
    /// (<see cref="DataContractSerializer"/>).
    /// </summary>
    public static class ObjectSerializer
    {
        /// <summary>
        /// Serializes a <see cref="DataContractAttribute"/> object into a string.
        /// </summary>
        /// <typeparam name="T">The type to be serialized.</typeparam>
        /// <param name="instance">The object to be serialized.</param>
        /// <returns>The string with the serialized object (an XML string).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Serialize<T>(T instance)
        {
            var memoryStream = new MemoryStream();
            using (var reader = new StreamReader(memoryStream))
            {
                var serializer = new DataContractSerializer(instance.GetType());
                serializer.WriteObject(memoryStream, instance);
                memoryStream.Position = 0;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Deserializes an String into an T typed object
        /// (using the <see cref="Serialize"/> method).
        /// </summary>
        /// <typeparam name="T">The type to be deserialized.</typeparam>
        /// <param name="xml">An XML string to be deserialized to an object of type T.</param>
        /// <returns>The deserialized object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Deserialize<T>(string xml)
        {
            using (var memoryStream = new MemoryStream())
            {
                byte[] xmlBytes = Encoding.UTF8.GetBytes(xml);
                memoryStream.Write(xmlBytes, 0, xmlBytes.Length);
                memoryStream.Position = 0;
                var deserializer = new DataContractSerializer(typeof(T));
                return (T)deserializer.ReadObject(memoryStream);
            }
        }

        /// <summary>
        /// Clones a given object of type T to another instance on new memory location.
        /// </summary>
        /// <typeparam name="T">The type of the cloned object.</typeparam>
        /// <param name="instance">The object to be cloned.</param>
        /// <returns>The cloned object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Clone<T>(T instance)
        {
            return Deserialize<T>(Serialize<T>(instance));
        }
    }
}
