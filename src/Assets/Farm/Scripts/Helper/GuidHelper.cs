using System;

namespace Assets.Farm.Scripts.Helper
{
    public static class GuidHelper
    {
        /// <summary>
        /// A new unique id: 32 lowercase hex digits without dashes.
        /// </summary>
        public static string New
        {
            get { return Guid.NewGuid().ToString("N"); }
        }
    }
}
