// Stand-in for Unity IAP's WinRT store name (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public class WinRT
    {
        public const string Name = "WinRT";
    }
}
