using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using Plugin.InAppBilling;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSubscriptionAbout : StackLayout
    {
        public bool IsBusy { get; set; }

        public CustomSubscriptionAbout()
        {
            InitializeComponent();
            // The XAML status label binds to this shared manager.
            BindingContext = PagePropertyManager.BillingManager;
        }

        private void Try_Tapped(object sender, EventArgs e)
        {
            NavigationManager.PopupNavigate(new MessagePopup("Ücretsiz dene", "Aylık aboneliği seçip, ardından ücretsiz deneme için uygun olduğunu doğrula."));
        }

        private async void Subscription_Tapped(object sender, EventArgs e)
        {
            // The store is queried only while the state is Nothing; once it is known, a tap goes
            // straight to the message or the offers.
            if (PagePropertyManager.BillingManager.SubscriptionState == BillingManager.SubscriptionStatus.Nothing)
            {
                // Ignores repeat taps while a store query is pending.
                if (IsBusy)
                    return;

                IsBusy = true;
                var loading = new LoadingPopup();
                NavigationManager.PopupNavigate(loading);

                var purchases = await PagePropertyManager.BillingManager.GetPurchase(BillingManager.BillingType.Subscription);

                // A null result is treated as a store connection failure. The busy flag is cleared
                // and the loading popup closed so a later tap can retry, while the state stays
                // Nothing.
                if (purchases == null)
                {
                    IsBusy = false;
                    loading.Dispose();
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Google play store bağlantısı kurulamıyor!"));
                    return;
                }

                // Only the first purchase is passed; an empty list passes null.
                PagePropertyManager.BillingManager.UpdateSubscriptionState(purchases.FirstOrDefault());

                IsBusy = false;

                loading.Dispose();
            }

            if (PagePropertyManager.BillingManager.SubscriptionState == BillingManager.SubscriptionStatus.Subscribed)
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Zaten bir aboneliğin bulunuyor."));
            else
                NavigationManager.PopupNavigate(new SubscriptionPopup(true));
        }

        private void Cancelation_Tapped(object sender, EventArgs e)
        {
            NavigationManager.PopupNavigate(new MessagePopup("Abonelik iptali", "1) Play Store uygulamasını aç\n2) Hesabının simgesine dokun\n3) Ödemeler ve abonelikler sayfasına git\n4) Abonelikler sayfasına git\n5) Brarito uygulamasını bularak, aboneliği iptal et seçeneğini seç.\n\nYukarıdaki adımları uygulayarak aboneliğini iptal edebilirsin."));
        }
    }
}
