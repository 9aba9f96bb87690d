// Stand-in for Windows.Data.Json on the framework's JSON serializer: an object of named string,
// number and boolean values. Whole numbers are written as integers.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Windows.Data.Json
{
    /// <summary>
    /// Only string, number and boolean values can be made here; the Windows JsonValue also has
    /// null, array and object values and parsing.
    /// </summary>
    public sealed class JsonValue
    {
        private JsonValue(object value)
        {
            Value = value;
        }

        internal object Value { get; }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(input);
        }

        public static JsonValue CreateNumberValue(double input)
        {
            return new JsonValue(input);
        }

        public static JsonValue CreateBooleanValue(bool input)
        {
            return new JsonValue(input);
        }
    }

    public sealed class JsonObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetNamedValue(string name, JsonValue value)
        {
            values[name] = value.Value;
        }

        public string Stringify()
        {
            var serializer = new DataContractJsonSerializer(values.GetType(), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, values);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
