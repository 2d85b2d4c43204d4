// Stand-in for the request form of the game's HTTP servers: the fields of the p parameter
// (Encrypt(JSON of a string dictionary)).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UUNI.Utilities;

namespace GameServer
{
    public class ApiRequest
    {
        private readonly Dictionary<string, string> _fields;

        public ApiRequest(Dictionary<string, string> fields)
        {
            _fields = fields ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads the p parameter (already URL-decoded); null when it is missing or does not decrypt.
        /// </summary>
        public static ApiRequest Parse(string p)
        {
            if (string.IsNullOrEmpty(p))
            {
                return null;
            }
            try
            {
                // A '+' of the Base64 text that reached the query unescaped reads back as a space.
                string json = Cryptography.Decrypt(p.Replace(' ', '+'));
                return new ApiRequest(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The field, or null.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return _fields.TryGetValue(name, out value) ? value : null;
            }
        }

        public int GetInt(string name, int fallback)
        {
            int value;
            return int.TryParse(this[name], out value) ? value : fallback;
        }

        public long GetLong(string name, long fallback)
        {
            long value;
            return long.TryParse(this[name], out value) ? value : fallback;
        }

        /// <summary>
        /// The field split at '|', empty parts dropped.
        /// </summary>
        public string[] GetList(string name)
        {
            string value = this[name];
            return string.IsNullOrEmpty(value) ? new string[0] : value.Split('|', StringSplitOptions.RemoveEmptyEntries);
        }

        public T GetEnum<T>(string name, T fallback) where T : struct
        {
            T value;
            return Enum.TryParse(this[name], out value) ? value : fallback;
        }
    }
}
