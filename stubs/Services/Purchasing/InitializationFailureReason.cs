// Stand-in for Unity IAP's InitializationFailureReason (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }
}
