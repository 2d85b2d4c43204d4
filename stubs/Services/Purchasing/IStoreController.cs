// Stand-in for Unity IAP's IStoreController (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);
    }
}
