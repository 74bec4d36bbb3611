using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace Brarito.Tests
{
    /// <summary>
    /// A store account that sells whatever is asked and then owns it; only a test sets it, through
    /// CrossInAppBilling.Current, for a phone running in the test process.
    /// </summary>
    sealed class PayingStore : IInAppBilling
    {
        readonly List<InAppBillingPurchase> owned = new List<InAppBillingPurchase>();

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) => Task.FromResult(owned.AsEnumerable());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null, string subOfferToken = null)
        {
            owned.Add(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased, TransactionDateUtc = DateTime.UtcNow, PurchaseToken = productId });
            return Task.FromResult(owned.Last());
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier) =>
            Task.FromResult(transactionIdentifier.Select(id => (id, true)));
    }
}
