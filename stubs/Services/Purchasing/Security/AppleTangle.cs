// Stand-in for Unity IAP's receipt validation: the game's generated AppleTangle key data (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing.Security
{
    public class AppleTangle
    {
        /// <summary>
        /// The stand-in store signs nothing, so there is no key: an empty array.
        /// </summary>
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
