// Stand-in for the billing SDK (UnityEngine.Purchasing): every purchase answers unpaid. Only a
// test's own call to Store.Approve makes the next purchase succeed.
using System;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled, PaymentDeclined, Unknown }

    public static class Store
    {
        static bool approveNext;

        /// <summary>For tests only: the next purchase is paid.</summary>
        public static void Approve() => approveNext = true;

        /// <summary>Buys the product; the callback gets null on success or the reason it failed.</summary>
        public static void Purchase(string productId, Action<string, PurchaseFailureReason?> callback)
        {
            bool paid = approveNext;
            approveNext = false;
            Debug.Log("Store.Purchase " + productId + (paid ? " paid" : " unpaid"));
            callback(productId, paid ? (PurchaseFailureReason?)null : PurchaseFailureReason.PaymentDeclined);
        }
    }
}
