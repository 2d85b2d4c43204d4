// Stand-in for Unity IAP's receipt validation: GooglePlayReceipt (billing service replaced by a local store that answers unpaid).
using System;

namespace UnityEngine.Purchasing.Security
{
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string productID, string transactionID, DateTime purchaseDate)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.purchaseDate = purchaseDate;
        }

        public string productID { get; private set; }

        public string transactionID { get; private set; }

        public DateTime purchaseDate { get; private set; }
    }
}
