/*
 * Presents subscription plans in a popup and starts a purchase for the plan the user taps. The
 * list shows a fixed set of product entries. A tap reads the tapped view's ClassId as the product
 * id, plays a tap animation, asks the shared billing manager to buy that product as a
 * subscription, and reports the outcome in a message popup. A busy flag stops a second tap from
 * starting another purchase while one is pending. The other handlers close this popup, show
 * free-trial guidance, or swap it for a details popup.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarito.Custom.Views;
using MvvmHelpers;
using Brarito.Shared;
using Brarito.Custom.Controls;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionPopup : CustomPopup
    {
        #region Private Variables
        /// <summary>
        /// Each entry pairs a billing product id with the label shown for it in the list.
        /// </summary>
        private List<SubscriptionCombine> Subscriptions { get; } = new List<SubscriptionCombine>()
        {
            new SubscriptionCombine("monthly_subscription", "Aylık Abonelik (9,99 ₺)"),
            new SubscriptionCombine("three_monthly_subscription", "3 Aylık Abonelik (27,99 ₺)")
        };
        #endregion

        #region Private Variables
        bool IsPickBusy { get; set; }
        #endregion

        #region Constructor
        public SubscriptionPopup(bool isHideAbout)
        {
            InitializeComponent();

            about.IsVisible = !isHideAbout;

            collection.ItemsSource = Subscriptions;

            // Without the details link the popup needs less room, so the content height is set to
            // 225.
            if (isHideAbout)
            {
                Content.HeightRequest = 225;
            }
        }
        #endregion

        #region Private Functions
        private async void SubscriptionPick_Tapped(System.Object sender, EventArgs e)
        {
            if (IsPickBusy)
            {
                return;
            }

            // The flag is set before any await, so a second tap during the animation or the
            // purchase returns at the check above.
            IsPickBusy = true;

            View view = sender as View;

            string selection = view.ClassId;

            await ExtensionManager.PlayAnimation(view);

            BillingManager.BillingResult result = await PagePropertyManager.BillingManager.Purchase(selection, BillingManager.BillingType.Subscription);

            // Only Success closes this popup. Failed and Error show a failure message and leave
            // the popup open for another try, and any other result shows nothing.
            if (result == BillingManager.BillingResult.Success)
            {
                NavigationManager.PopupNavigate(new MessagePopup("İşlem Başarılı", "Teşekkürler.. Abonelik işlemi başarılı.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                NavigationManager.PopupNavigateBack(this);
            }
            else if (result == BillingManager.BillingResult.Failed || result == BillingManager.BillingResult.Error)
            {
                NavigationManager.PopupNavigate(new MessagePopup("İşlem Başarısız", "Abonelik işlemi başarısız.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
            }

            // The flag is cleared only after the purchase call has returned, so the list accepts
            // taps again.
            IsPickBusy = false;
        }

        private void Cancel_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }

        private async void FreeTrial_Tapped(object sender, EventArgs e)
        {
            await ExtensionManager.PlayAnimation(sender as View);

            NavigationManager.PopupNavigate(new MessagePopup("Ücretsiz dene", "Aylık aboneliği seçip, ardından ücretsiz deneme için uygun olduğunu doğrula.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
        }

        private async void About_Tapped(object sender, EventArgs e)
        {
            await ExtensionManager.PlayAnimation(sender as View);

            // This popup is closed before the details popup is pushed, so the two are not stacked.
            NavigationManager.PopupNavigateBack(this);

            NavigationManager.PopupNavigate(new SubscriptionAboutPopup());
        }
        #endregion

        #region Private Class
        /// <summary>
        /// Row model for the plan list, where Id is the billing product id and Name is the
        /// displayed label.
        /// </summary>
        class SubscriptionCombine : BaseViewModel
        {
            #region Public Variables
            public string Id { get; set; }
            public string Name { get; set; }
            #endregion

            #region Constructor
            public SubscriptionCombine(string id, string name)
            {
                Id = id;
                Name = name;
            }
            #endregion
        }
        #endregion
    }
}
