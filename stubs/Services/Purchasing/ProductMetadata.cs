// Stand-in for Unity IAP's ProductMetadata (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString, string localizedTitle)
        {
            this.localizedPriceString = localizedPriceString;
            this.localizedTitle = localizedTitle;
        }

        public string localizedPriceString { get; private set; }

        public string localizedTitle { get; private set; }
    }
}
