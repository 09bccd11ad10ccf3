/*
 * Deep-copies an object by binary-serializing it into memory and deserializing it back, so the
 * type and everything it references must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace InstrumentManager.Core.Utilities
{
    public class CloningService
    {
        public static T Clone<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
