/*
 * Deep-copies an object by binary-serializing it into a memory stream, rewinding to the start, and
 * deserializing a new, separate object graph.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalnoDex.Core.Utils
{
    public static class ObjectExtension
    {
        public static T DeepClone<T>(this T src)
        {
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, src);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return (T)binaryFormatter.Deserialize(memoryStream);
            }
        }
    }
}
