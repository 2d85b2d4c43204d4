// Stand-in for Unity IAP's ProductType (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
