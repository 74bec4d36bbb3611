/*
 * Shows a loading popup while the billing manager is asked for subscription purchases the first
 * time the page appears with no known state, then records the first purchase as the subscription
 * state; if the store cannot be reached, it shows a warning popup instead.
 */
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionAboutPage : ContentPage
    {
        public SubscriptionAboutPage()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The store is queried only while the state is Nothing, so once another state has been
            // recorded, later appearances skip the call and the loading popup.
            if (PagePropertyManager.BillingManager.SubscriptionState == BillingManager.SubscriptionStatus.Nothing)
            {
                LoadingPopup loading = new LoadingPopup();
                NavigationManager.PopupNavigate(loading);
                var result = await PagePropertyManager.BillingManager.GetPurchase(BillingManager.BillingType.Subscription);
                // A null result means the store could not be reached. The state stays Nothing, so the
                // store is asked again the next time the page appears.
                if (result == null)
                {
                    loading.Dispose();
                    NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Google play store bağlantısı kurulamıyor! Abonelik durum bilgisi gösterilemeyecek.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                    return;
                }
                // FirstOrDefault passes null when the returned list is empty.
                PagePropertyManager.BillingManager.UpdateSubscriptionState(result.FirstOrDefault());
                loading.Dispose();
            }
        }
    }
}
