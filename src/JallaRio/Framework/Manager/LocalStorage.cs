using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Framework.Manager
{
    /// <summary>
    /// Objects kept on this device as JSON files under persistentDataPath/LocalStorage, one file
    /// per key, in an optional sub-folder. An encrypted entry holds the JSON encrypted with
    /// Cryptography.
    /// </summary>
    public static class LocalStorage
    {
        private const string FolderName = "LocalStorage";

        public static bool Exists(string key)
        {
            return File.Exists(FilePath(string.Empty, key));
        }

        public static void SaveObject(string key, object value, bool encrypt = false)
        {
            SaveObject(string.Empty, key, value, encrypt);
        }

        public static void SaveObject(string directory, string key, object value, bool encrypt)
        {
            string path = FilePath(directory, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string json = JsonConvert.SerializeObject(value);
            File.WriteAllText(path, encrypt ? Cryptography.Encrypt(json) : json);
        }

        /// <summary>
        /// The stored object, or the default of T when the key has never been saved.
        /// </summary>
        public static T LoadObject<T>(string key, bool encrypt = false)
        {
            return LoadObject<T>(string.Empty, key, encrypt);
        }

        public static T LoadObject<T>(string directory, string key, bool encrypt)
        {
            string path = FilePath(directory, key);
            if (!File.Exists(path))
            {
                return default(T);
            }
            string text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<T>(encrypt ? Cryptography.Decrypt(text) : text);
        }

        /// <summary>
        /// The keys saved in the given sub-folder; none when it does not exist.
        /// </summary>
        public static string[] AllKeys(string directory)
        {
            string folder = Path.Combine(Root, directory ?? string.Empty);
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            return Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
        }

        private static string Root
        {
            get { return Path.Combine(Application.persistentDataPath, FolderName); }
        }

        private static string FilePath(string directory, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("A key is required.", "key");
            }
            return Path.Combine(Root, directory ?? string.Empty, key);
        }
    }
}
