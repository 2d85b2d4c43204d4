// Stand-in for Unity IAP's Product (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        /// <summary>
        /// The receipt of the last purchase of this product; null until one is made.
        /// </summary>
        public string receipt { get; internal set; }

        public string transactionID { get; internal set; }
    }
}
