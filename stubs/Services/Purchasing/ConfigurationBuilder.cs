// Stand-in for Unity IAP's ConfigurationBuilder (billing service replaced by a local store that answers unpaid).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Collects the products the game declares before it initializes the store.
    /// </summary>
    public class ConfigurationBuilder
    {
        private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public bool useCloudCatalog { get; set; }

        internal IList<ProductDefinition> Products
        {
            get { return _products; }
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The stand-in store is a Google Play store, so a product's store-specific id is its
        /// GooglePlay entry, or its own id where it has none.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            var storeSpecificId = storeIDs == null ? null : storeIDs.ForStore(GooglePlay.Name);
            if (string.IsNullOrEmpty(storeSpecificId))
            {
                storeSpecificId = id;
            }
            _products.RemoveAll(p => p.id == id);
            _products.Add(new ProductDefinition(id, storeSpecificId, type));
            return this;
        }
    }
}
