using System;
using System.Linq;
using System.Text;

namespace Assets.Farm.Scripts.Helper
{
    public static class StringExtensions
    {
        /// <summary>
        /// The separator of the parts of a table-storage key ("time___playerGuid").
        /// </summary>
        private const string KeySeparator = "___";

        /// <summary>
        /// True when the text equals one of the values.
        /// </summary>
        public static bool In(this string text, params string[] values)
        {
            return values != null && values.Contains(text);
        }

        /// <summary>
        /// The digits of the text in their order, everything else dropped: "Money500" gives "500".
        /// </summary>
        public static string GetNumeric(this string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return new string(text.Where(c => c >= '0' && c <= '9').ToArray());
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes of the text; null gives an empty text.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return text == null ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Joins the parts of a partition or row key with "___".
        /// </summary>
        public static string CombinePartitionOrRowKey(this string[] parts)
        {
            return string.Join(KeySeparator, parts);
        }
    }
}
