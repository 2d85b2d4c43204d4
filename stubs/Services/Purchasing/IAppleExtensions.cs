// Stand-in for Unity IAP's IAppleExtensions (billing service replaced by a local store that answers unpaid).
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
