// Stand-in for Unity IAP's PurchaseProcessingResult (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }
}
