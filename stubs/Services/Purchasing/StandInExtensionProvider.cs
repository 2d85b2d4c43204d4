// Stand-in for Unity IAP's IExtensionProvider: the local stand-in store (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    internal class StandInExtensionProvider : IExtensionProvider
    {
        private readonly StandInAppleExtensions _apple = new StandInAppleExtensions();

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (_apple is T)
            {
                return (T)(object)_apple;
            }
            return default(T);
        }
    }
}
