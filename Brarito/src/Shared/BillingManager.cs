/*
 * Wraps the InAppBilling plugin for buying items and querying purchases, and exposes the resulting
 * subscription details as bindable properties through the MvvmHelpers base view model. Purchase
 * uses IsBusy to turn away overlapping calls, checks network access, connects, buys, and for a
 * purchased subscription fills in the display properties and the state. GetPurchase runs the same
 * connect, query and disconnect cycle without the busy guard. UpdateSubscriptionState turns a
 * purchase record into a SubscriptionStatus and, when it is purchased, fills the same properties
 * that Purchase does, so either path leaves the view model in the same shape.
 */
using MvvmHelpers;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brarito.Shared
{
    /***
     * 
     * Monthly subscription = monthly_subscription
     * 3 Monthly subscription = three_monthly_subscription
     * 
     * Monthly user item = monthly_user_item
     * 3 Monthly user item = three_monthly_user_item
     * 6 Monthly user item = six_monthly_user_item
     * Yearly user item = yearly_user_item
     * 
     ***/

    public class BillingManager : BaseViewModel
    {
        #region Fields (4) 

        private bool isSubscribed;
        /// <summary>
        /// Placeholder text that these display strings keep until a purchased subscription
        /// overwrites them.
        /// </summary>
        private string subscriptionName = "Yok";
        private string subscriptionDate = "Yok";
        private string expirationDate = "Yok";

        #endregion Fields 

        #region Enums (3) 

        /// <summary>
        /// Purchase returns Nothing when another purchase is running or the user cancelled, Error
        /// when there is no internet or the connection fails, and Failed for every other
        /// unsuccessful outcome.
        /// </summary>
        public enum BillingResult
        {
            Nothing = 0,
            Success = 1,
            Failed = 2,
            Error = 3
        }

        public enum BillingType
        {
            InAppPurchase = 0,
            Subscription = 1
        }

        /// <summary>
        /// Set only by UpdateSubscriptionState: NotSubscribed when there is no purchase record,
        /// Nothing when a record exists but is not in the Purchased state.
        /// </summary>
        public enum SubscriptionStatus
        {
            Nothing = 0,
            Subscribed = 1,
            NotSubscribed = 2
        }

        #endregion Enums 

        #region Properties (5) 

        public bool IsSubscribed
        {
            get { return isSubscribed; }
            set { SetProperty(ref isSubscribed, value); }
        }

        public string SubscriptionName
        {
            get { return subscriptionName; }
            set { SetProperty(ref subscriptionName, value); }
        }

        public string SubscriptionDate
        {
            get { return subscriptionDate; }
            set { SetProperty(ref subscriptionDate, value); }
        }

        public string ExpirationDate
        {
            get { return expirationDate; }
            set { SetProperty(ref expirationDate, value); }
        }

        /// <summary>
        /// A plain auto-property with no SetProperty call, so changing it raises no change
        /// notification; it is Nothing until UpdateSubscriptionState runs.
        /// </summary>
        public SubscriptionStatus SubscriptionState { get; set; }
        #endregion Properties 

        #region Methods (4) 

        public async Task<BillingResult> Purchase(string item, BillingType type)
        {
            // This check sits outside the try, so a rejected second call does not reach the
            // finally block that would disconnect and clear the first call's IsBusy.
            if (IsBusy)
            {
                return BillingResult.Nothing;
            }

            IsBusy = true;

            // Only exits that fall through to the final return assign this; the early returns
            // inside the try return their own values.
            BillingResult result;

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return BillingResult.Error;
                }

                var connected = await CrossInAppBilling.Current.ConnectAsync(true);

                if (!connected)
                {
                    return BillingResult.Error;
                }

                // Maps the local BillingType onto the plugin's item type. A null purchase is
                // reported as Failed below.
                InAppBillingPurchase purchase = await CrossInAppBilling.Current.PurchaseAsync(item, (type == BillingType.InAppPurchase ? Plugin.InAppBilling.ItemType.InAppPurchase : Plugin.InAppBilling.ItemType.Subscription), null, null, null);

                if (purchase == null)
                {
                    return BillingResult.Failed;
                }
                else if (purchase.State == PurchaseState.Purchased)
                {
                    result = BillingResult.Success;

                    // For subscriptions the display properties are filled here, and
                    // UpdateSubscriptionState then sets SubscriptionState to Subscribed and
                    // assigns the same name and date again from the same purchase.
                    if (type == BillingType.Subscription)
                    {
                        IsSubscribed = true;
                        SubscriptionName = GetSubscriptionName(purchase.ProductId);
                        SubscriptionDate = ExtensionManager.ToDateString(purchase.TransactionDateUtc, "tr-TR");
                        UpdateSubscriptionState(purchase);
                    }

                    // Finalizing runs only on Android and has its own catch, so a failure here
                    // leaves the result as Success.
                    try
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.PurchaseToken);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    result = BillingResult.Failed;
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                // A user cancel maps to Nothing rather than Failed, so callers can tell a cancel
                // apart from a real failure.
                if (ex.PurchaseError == PurchaseError.UserCancelled)
                {
                    result = BillingResult.Nothing;
                }
                else
                {
                    result = BillingResult.Failed;
                }
            }
            catch (Exception )
            {
                result = BillingResult.Failed;
            }
            finally
            {
                // Runs on every exit from the try, including the no-internet return, so
                // DisconnectAsync is called even when ConnectAsync was never attempted. IsBusy is
                // cleared afterwards so the next purchase can start.
                await CrossInAppBilling.Current.DisconnectAsync();
                IsBusy = false;
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no internet, when the
        /// connection fails or when any exception occurs, so callers must check for null. It has no
        /// IsBusy guard and can run while Purchase is running.
        /// </summary>
        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchase(BillingType type)
        {
            IEnumerable<InAppBillingPurchase> purchases;

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return null;
                }

                var connected = await CrossInAppBilling.Current.ConnectAsync(true);

                if (!connected)
                {
                    return null;
                }

                purchases = await CrossInAppBilling.Current.GetPurchasesAsync((type == BillingType.InAppPurchase ? ItemType.InAppPurchase : ItemType.Subscription));
            }
            catch
            {
                return null;
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return purchases;
        }

        /// <summary>
        /// Null maps to NotSubscribed, the Purchased state maps to Subscribed, and any other state
        /// maps to Nothing. Only Subscribed changes IsSubscribed, the name and the date, so the
        /// other outcomes leave an earlier true value and its strings in place.
        /// </summary>
        public void UpdateSubscriptionState(InAppBillingPurchase result)
        {
            if (ExtensionManager.IsNull(result))
            {
                SubscriptionState = SubscriptionStatus.NotSubscribed;
            }
            else if (result.State == PurchaseState.Purchased)
            {
                SubscriptionState = SubscriptionStatus.Subscribed;
            }
            else
            {
                SubscriptionState = SubscriptionStatus.Nothing;
            }

            if (SubscriptionState == SubscriptionStatus.Subscribed)
            {
                IsSubscribed = true;
                SubscriptionName = GetSubscriptionName(result.ProductId);
                SubscriptionDate = ExtensionManager.ToDateString(result.TransactionDateUtc, "tr-TR");
            }
        }

        /// <summary>
        /// Subscription and user-item SKUs of the same length share a label, e.g.
        /// "three_monthly_user_item" and "three_monthly_subscription" both give "3 aylık abonelik".
        /// Any unlisted SKU returns an empty string.
        /// </summary>
        private string GetSubscriptionName(string sku)
        {
            string name = string.Empty;

            switch (sku)
            {
                case "monthly_subscription":
                    name = "Aylık abonelik";
                    break;

                case "three_monthly_subscription":
                    name = "3 aylık abonelik";
                    break;

                case "monthly_user_item":
                    name = "Aylık abonelik";
                    break;

                case "three_monthly_user_item":
                    name = "3 aylık abonelik";
                    break;

                case "six_monthly_user_item":
                    name = "6 aylık abonelik";
                    break;

                case "yearly_user_item":
                    name = "1 yıllık abonelik";
                    break;
            }

            return name;
        }
        #endregion Methods 
    }
}
