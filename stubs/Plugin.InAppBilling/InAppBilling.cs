// Stand-in for Plugin.InAppBilling: the store's billing API; the default store answers unpaid (no purchases, nothing can be bought).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription,
    }

    /// <summary>
    /// Only two of the plugin's purchase states are declared here; the library's PurchaseState also
    /// has values such as Purchasing and Restored.
    /// </summary>
    public enum PurchaseState
    {
        Unknown,
        Purchased,
    }

    public enum PurchaseError
    {
        UserCancelled,
        ItemUnavailable,
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }

        public PurchaseState State { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base("Purchase failed: " + error)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null);

        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        // Only a test's own call replaces the store.
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    // A store account that owns nothing and can buy nothing.
    class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>
        /// The stub returns true without contacting any store, whereas the plugin connects to the
        /// platform's billing service and can report failure.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null) =>
            Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.ItemUnavailable));

        // No purchase exists, so no token can be acknowledged.
        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier) =>
            Task.FromResult(transactionIdentifier.Select(id => (id, false)));
    }
}
