// Stand-in for Unity IAP's IStoreExtension (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public interface IStoreExtension
    {
    }
}
