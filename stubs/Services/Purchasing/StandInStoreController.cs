// Stand-in for Unity IAP's IStoreController: the local stand-in store (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    internal class StandInStoreController : IStoreController
    {
        private readonly IStoreListener _listener;

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            _listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        /// <summary>
        /// Answers at once: OnPurchaseFailed(PaymentDeclined), or ProcessPurchase with a receipt
        /// when a test approved this purchase; an unknown id fails with ProductUnavailable.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            if (product == null)
            {
                var definition = new ProductDefinition(productId, productId, ProductType.Consumable);
                _listener.OnPurchaseFailed(new Product(definition, new ProductMetadata(string.Empty, string.Empty)), PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandInStore.TakeApproval())
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            StandInStore.Issue(product);
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
