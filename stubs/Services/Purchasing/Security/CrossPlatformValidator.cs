// Stand-in for Unity IAP's receipt validation: CrossPlatformValidator (billing service replaced by a local store that answers unpaid).
namespace UnityEngine.Purchasing.Security
{
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        /// <summary>
        /// Accepts only a receipt that the local stand-in store issued for an approved purchase;
        /// anything else throws IAPSecurityException.
        /// </summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            var issued = StandInStore.FindIssued(unityIAPReceipt);
            if (issued == null)
            {
                throw new IAPSecurityException("The receipt was not issued by this store.");
            }
            return new IPurchaseReceipt[] { issued };
        }
    }
}
