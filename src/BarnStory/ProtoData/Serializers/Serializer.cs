using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace BarnStory.ProtoData.Serializers
{
    /// <summary>
    /// Writes a record to a stream and reads it back, as UTF-8 JSON.
    /// </summary>
    public class Serializer
    {
        public void Serialize(Stream destination, object value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            destination.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the rest of the stream as a record of the given type; when value is given, the
        /// record is read into it.
        /// </summary>
        public object Deserialize(Stream source, object value, Type type)
        {
            string json;
            using (var reader = new StreamReader(source, Encoding.UTF8, false, 1024, true))
            {
                json = reader.ReadToEnd();
            }
            if (value == null)
            {
                return JsonConvert.DeserializeObject(json, type);
            }
            JsonConvert.PopulateObject(json, value);
            return value;
        }
    }
}
