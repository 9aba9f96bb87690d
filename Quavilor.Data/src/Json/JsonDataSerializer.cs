using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Quavilor.Data.Json
{
    /// <summary>
    /// JSON of [DataContract] types, shared with the app: byte arrays are written as number arrays
    /// and enums as numbers. Bad JSON throws.
    /// </summary>
    public sealed class JsonDataSerializer
    {
        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
