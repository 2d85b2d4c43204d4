// Stand-in for Unity IAP's IAppleExtensions: the local stand-in store (billing service replaced by a local store that answers unpaid).
using System;

namespace UnityEngine.Purchasing
{
    internal class StandInAppleExtensions : IAppleExtensions
    {
        /// <summary>
        /// Nothing was ever paid for, so there is nothing to restore: the callback hears success
        /// and no ProcessPurchase follows.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(true);
            }
        }
    }
}
