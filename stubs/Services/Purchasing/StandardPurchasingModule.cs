// Stand-in for Unity IAP's StandardPurchasingModule (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The purchasing module; here it always leads to the local stand-in store.
    /// </summary>
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }
}
