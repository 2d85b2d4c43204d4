// Stand-in for Unity IAP's IExtensionProvider (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
}
