// Stand-in for Unity IAP's GooglePlay store name (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing
{
    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }
}
