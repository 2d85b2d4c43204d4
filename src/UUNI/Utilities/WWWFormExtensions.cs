using System;
using System.Globalization;
using UnityEngine;

namespace UUNI.Utilities
{
    public static class WWWFormExtensions
    {
        /// <summary>
        /// Adds the field with the value as invariant text; a null value adds nothing.
        /// </summary>
        public static void AddFieldWithCheckNull(this WWWForm form, string fieldName, object value)
        {
            if (value == null)
            {
                return;
            }
            form.AddField(fieldName, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
