// Stand-in for the store billing plugin (Plugin.InAppBilling): it connects, and a purchase
// answers a moment later, unpaid (null) unless a test has approved that product with ApprovePurchase.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public interface IInAppBilling
    {
        bool InTestingMode { get; set; }
        Task<bool> ConnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
        Task DisconnectAsync();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        readonly HashSet<string> approved = new HashSet<string>();
        readonly HashSet<string> unacknowledged = new HashSet<string>();

        public bool InTestingMode { get; set; }

        /// <summary>A test's own call: the next purchase of this product is paid for.</summary>
        public void ApprovePurchase(string productId) { lock (approved) approved.Add(productId); }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            await Task.Delay(500);   // the store's own purchase screen answers a moment later
            lock (approved)
            {
                if (!approved.Remove(productId)) return null;
                var purchase = new InAppBillingPurchase { ProductId = productId, PurchaseToken = Guid.NewGuid().ToString() };
                unacknowledged.Add(purchase.PurchaseToken);
                return purchase;
            }
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken)
        {
            lock (approved) return Task.FromResult(unacknowledged.Remove(purchaseToken));
        }

        public Task DisconnectAsync() => Task.CompletedTask;
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }
}
