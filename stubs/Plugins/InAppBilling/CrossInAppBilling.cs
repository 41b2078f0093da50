// Stand-in for the Plugin.InAppBilling package: the store's billing service of the host "phone".
// Nobody pays here: a purchase ends without payment (null) and nothing is owned, unless a test
// sets a purchase with Test_Set_Purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();

        /// <summary>Tests only: the store now holds a paid purchase of this product.</summary>
        public static void Test_Set_Purchase(string productId, ItemType itemType = ItemType.InAppPurchase)
        {
            ((InAppBillingImplementation)Current).Add_Owned(productId, itemType);
        }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
    }

    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased,
        Restored
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
        public string PurchaseToken { get; set; }
    }

    internal class InAppBillingImplementation : IInAppBilling
    {
        private readonly object gate = new object();
        private readonly List<(ItemType Type, InAppBillingPurchase Purchase)> owned = new List<(ItemType, InAppBillingPurchase)>();

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            // Always true without reaching any store; the real plugin reports whether the
            // connection to the billing service succeeded.
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Returns the owned purchase of the product, else null: the user did not pay.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                throw new ArgumentNullException(nameof(productId));
            }
            InAppBillingPurchase purchase;
            lock (gate)
            {
                // Unlike the real plugin, no store purchase flow is shown and nothing is bought
                // here; only a purchase added with Test_Set_Purchase comes back.
                purchase = owned.Where(o => o.Type == itemType && o.Purchase.ProductId == productId).Select(o => o.Purchase).FirstOrDefault();
            }
            Console.WriteLine("InAppBilling: purchase " + productId + (purchase == null ? " not paid" : " paid"));
            return Task.FromResult(purchase);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (gate)
            {
                // Lists only purchases added by Test_Set_Purchase, where the real plugin asks the
                // store for the user's purchases.
                IEnumerable<InAppBillingPurchase> list = owned.Where(o => o.Type == itemType).Select(o => o.Purchase).ToList();
                return Task.FromResult(list);
            }
        }

        internal void Add_Owned(string productId, ItemType itemType)
        {
            lock (gate)
            {
                owned.RemoveAll(o => o.Type == itemType && o.Purchase.ProductId == productId);
                owned.Add((itemType, new InAppBillingPurchase
                {
                    ProductId = productId,
                    State = PurchaseState.Purchased,
                    PurchaseToken = Guid.NewGuid().ToString("N")
                }));
            }
        }
    }
}
