using System.Text;
using Newtonsoft.Json;

namespace BarnStory.ProtoData
{
    /// <summary>
    /// Reads a decrypted message body (UTF-8 JSON) back into its message class.
    /// </summary>
    public static class PayloadExtensions
    {
        public static T Deserialize<T>(this byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(payload));
        }
    }
}
