/*
 * Wraps PlayerPrefs so that keys are stored as their Cryptography.Md5 hash and values as
 * Cryptography.Encrypt output strings. Numbers are written as text and parsed on read. Callers
 * always pass the plain key, which every method hashes the same way.
 */
using System.Globalization;
using UnityEngine;
using UUNI.Utilities;

namespace JallaRio.Data
{
    /// <summary>
    /// 加密本地存储
    /// </summary>
    public class CryptoPrefs
    {
        /// <summary>
        /// 存储Integer
        /// </summary>
        public static void SetInt(string key, int val)
        {
            PlayerPrefs.SetString(Cryptography.Md5(key), Cryptography.Encrypt(val.ToString()));
        }

        /// <summary>
        /// 取出Integer值
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            string val = GetString(key, defaultValue.ToString());
            // A stored value that fails to parse yields 0, not defaultValue. A missing key gives
            // back the default text, so a default of 5 reads back as 5.
            int.TryParse(val, out int rval);
            return rval;
        }

        /// <summary>
        /// 存储Float值
        /// </summary>
        public static void SetFloat(string key, float val)
        {
            // Invariant culture keeps the decimal point fixed, so 1.5 is written and parsed as
            // "1.5" whatever the device locale.
            PlayerPrefs.SetString(Cryptography.Md5(key),
                Cryptography.Encrypt(val.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// 取出Float值
        /// </summary>
        public static float GetFloat(string key, float defaultValue = 0)
        {
            string val = GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture));
            float.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float rval);
            return rval;
        }

        /// <summary>
        /// 存储String值
        /// </summary>
        public static void SetString(string key, string val)
        {
            PlayerPrefs.SetString(Cryptography.Md5(key), Cryptography.Encrypt(val));
        }

        /// <summary>
        /// 取出String值
        /// </summary>
        public static string GetString(string key, string defaultValue = "")
        {
            string valStr = defaultValue;
            string encryptedStr = PlayerPrefs.GetString(Cryptography.Md5(key), defaultValue);
            // A raw value equal to the default is taken as a missing key and returned undecrypted;
            // anything else is decrypted.
            if (!valStr.Equals(encryptedStr))
            {
                valStr = Cryptography.Decrypt(encryptedStr);
            }

            return valStr;
        }

        /// <summary>
        /// 是否已经存储过该值
        /// </summary>
        public static bool HasKey(string key)
        {
            string hashedKey = Cryptography.Md5(key);
            return PlayerPrefs.HasKey(hashedKey);
        }

        /// <summary>
        /// 删除该值
        /// </summary>
        public static void DeleteKey(string key)
        {
            string hashedKey = Cryptography.Md5(key);
            PlayerPrefs.DeleteKey(hashedKey);
        }

        /// <summary>
        /// 删除所有值
        /// </summary>
        public static void DeleteAll()
        {
            // Clears every PlayerPrefs entry, including entries not written through this class.
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// 保存
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
