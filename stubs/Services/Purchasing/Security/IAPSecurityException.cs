// Stand-in for Unity IAP's receipt validation: IAPSecurityException (billing service replaced by a local store that answers unpaid).
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }
}
