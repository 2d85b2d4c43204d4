using System;
using System.Globalization;

namespace JallaRio.ServiceClient.Models
{
    public static class CountryCodeHelper
    {
        /// <summary>
        /// The two-letter ISO 3166 code of the device's region, from its current culture; "ZZ"
        /// (unknown) when the culture names no region.
        /// </summary>
        public static string GetIsoCountry()
        {
            try
            {
                CultureInfo culture = CultureInfo.CurrentCulture;
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    string code = new RegionInfo(culture.Name).TwoLetterISORegionName;
                    if (code.Length == 2 && code != "IV")
                    {
                        return code;
                    }
                }
            }
            catch (ArgumentException)
            {
                // A neutral culture (a language without a region) has no RegionInfo.
            }
            return "ZZ";
        }
    }
}
