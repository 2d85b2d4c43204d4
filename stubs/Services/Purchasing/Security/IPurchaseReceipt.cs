// Stand-in for Unity IAP's receipt validation: IPurchaseReceipt (billing service replaced by a local store that answers unpaid).
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string transactionID { get; }

        string productID { get; }

        DateTime purchaseDate { get; }
    }
}
