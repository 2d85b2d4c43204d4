// Stand-in for Unity IAP's AppleAppStore store name (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
