using System.Globalization;

namespace Utilities
{
    /// <summary>
    /// String tests used while reading the config workbook.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the whole text is an integer, e.g. "12" or "-3"; "Gold", "" and "1.5" are not.
        /// </summary>
        public static bool IsNumeric(this string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }
}
