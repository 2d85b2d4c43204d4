// Stand-in for Unity IAP's UnityPurchasing (billing service replaced by a local store that answers unpaid).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// Opens the local stand-in store with the products the builder holds and answers the
        /// listener at once: OnInitialized, or OnInitializeFailed(NoProductsAvailable) when the game
        /// declared none.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.Products)
            {
                // The store has no price list: every product shows Unity's test price and its id
                // as its title.
                products.Add(new Product(definition, new ProductMetadata(StandInStore.Price, definition.id)));
            }
            if (products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var controller = new StandInStoreController(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(controller, new StandInExtensionProvider());
        }
    }
}
