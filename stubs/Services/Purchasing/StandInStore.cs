// Stand-in only: the test switch and the receipts of the local store behind Unity IAP (billing service replaced by a local store that answers unpaid).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The local store answers every purchase as unpaid (PaymentDeclined). Only a test's call to
    /// <see cref="ApproveNextPurchase"/> lets the next purchase through: the store then issues a
    /// Google Play style order id ("GPA.dddd-dddd-dddd-ddddd") and a receipt that only this store's
    /// CrossPlatformValidator accepts. Not part of Unity IAP.
    /// </summary>
    public static class StandInStore
    {
        internal const string Price = "$0.01";

        private static readonly Dictionary<string, GooglePlayReceipt> _issued = new Dictionary<string, GooglePlayReceipt>();
        private static readonly System.Random _random = new System.Random();
        private static bool _approveNext;

        /// <summary>
        /// Lets the next purchase succeed, once.
        /// </summary>
        public static void ApproveNextPurchase()
        {
            _approveNext = true;
        }

        /// <summary>
        /// Forgets an unused approval and every receipt issued.
        /// </summary>
        public static void Reset()
        {
            _approveNext = false;
            _issued.Clear();
        }

        internal static bool TakeApproval()
        {
            var approved = _approveNext;
            _approveNext = false;
            return approved;
        }

        /// <summary>
        /// Completes an approved purchase: gives the product a new order id and receipt.
        /// </summary>
        internal static void Issue(Product product)
        {
            var transactionId = NewOrderId();
            var purchaseDate = DateTime.UtcNow;
            var payload = JsonSerializer.Serialize(new Dictionary<string, object>()
            {
                { "orderId", transactionId },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", new DateTimeOffset(purchaseDate).ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            var receipt = JsonSerializer.Serialize(new Dictionary<string, object>()
            {
                { "Store", GooglePlay.Name },
                { "TransactionID", transactionId },
                { "Payload", payload }
            });
            _issued[receipt] = new GooglePlayReceipt(product.definition.storeSpecificId, transactionId, purchaseDate);
            product.transactionID = transactionId;
            product.receipt = receipt;
        }

        internal static GooglePlayReceipt FindIssued(string receipt)
        {
            GooglePlayReceipt issued;
            if (receipt != null && _issued.TryGetValue(receipt, out issued))
            {
                return issued;
            }
            return null;
        }

        private static string NewOrderId()
        {
            var text = new StringBuilder("GPA.");
            foreach (var length in new[] { 4, 4, 4, 5 })
            {
                if (text.Length > 4)
                {
                    text.Append('-');
                }
                for (var i = 0; i < length; i++)
                {
                    text.Append((char)('0' + _random.Next(10)));
                }
            }
            return text.ToString();
        }
    }
}
