/*
 * Shows a popup listing borders, marking which ones the user owns and which one is currently
 * chosen, and lets the user pick an owned border or buy a locked one. On first appearance it
 * queries in-app purchases, builds one BorderCombine per border from the client's border list,
 * binds the list to the collection and scrolls to the current border. Tapping an owned border
 * raises BorderPicked with its id and closes the popup. Tapping a locked border starts a purchase
 * and, on success, unlocks that entry in place.
 */
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using MvvmHelpers;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BorderPickPopup : Custom.Views.CustomPopup
    {
        /// <summary>
        /// Makes OnAppearing build the list only once, so appearing again does not add duplicate
        /// entries to Borders.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Set in OnDisappearing and checked after the purchase query returns, so a popup closed
        /// during that wait is not filled.
        /// </summary>
        bool isDisposed;

        /// <summary>
        /// Id of the caller's current border; it is marked selected only if the user owns it.
        /// </summary>
        int BorderId { get; }
        /// <summary>
        /// Set at the start of a tap to ignore further taps while the animation or purchase runs.
        /// </summary>
        bool IsPickBusy { get; set; }

        private List<BorderCombine> Borders { get; }

        public delegate void BorderPickDelegate(int borderId);
        public event BorderPickDelegate BorderPicked;

        public BorderPickPopup(int borderId)
        {
            InitializeComponent();
            this.BorderId = borderId;
            this.Borders = new List<BorderCombine>();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (this.isLoaded)
                return;
            this.isLoaded = true;

            // A null result is treated as no store connection: an error popup is shown and this
            // popup closes itself.
            var inAppItems = await PagePropertyManager.BillingManager.GetPurchase(BillingManager.BillingType.InAppPurchase);
            if (this.isDisposed)
                return;

            if (inAppItems == null)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Google play store bağlantısı kurulamıyor!", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                NavigationManager.PopupNavigateBack(this);
                return;
            }

            DatabaseManager.CurrentClient.GetBorderList().ForEach((t) =>
            {
                // Product name is the part after the last slash with ".png" removed, e.g.
                // "frames/gold.png" gives "gold". With no slash, LastIndexOf gives -1, so nothing
                // is removed.
                var purchaseName = t.Image.Remove(0, t.Image.LastIndexOf("/", t.Image.Length) + 1).Replace(".png", string.Empty);
                // Tier 0 borders count as owned for free; others need a purchase whose ProductId
                // equals the lowercased name.
                var isBought = t.Tier == 0 ||
                    !ExtensionManager.IsNull(inAppItems.ToList().Find((o) => o.ProductId == purchaseName.ToLower()));
                var isSelected = isBought && t.Id == this.BorderId;

                var tierText = string.Empty;
                // Tiers other than 0 to 3 get an empty label.
                switch (t.Tier)
                {
                    case 0: tierText = "Basit"; break;
                    case 1: tierText = "Sade"; break;
                    case 2: tierText = "Görkemli"; break;
                    case 3: tierText = "Destansı"; break;
                }
                this.Borders.Add(new BorderCombine(t.Id, t.Image, tierText, isSelected, isBought));
            });

            this.collection.ItemsSource = this.Borders;

            // Centers the current border without animation; skipped when its id is not in the
            // list.
            var selectedItem = Borders.Find(t => t.Id == this.BorderId);
            if (!ExtensionManager.IsNull(selectedItem))
            {
                this.collection.ScrollTo(selectedItem, ScrollToPosition.Center, false);
            }

            await Task.Delay(250);
            this.loading.IsLoading = false;
            this.collection.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.isDisposed = true;
        }

        private async void BorderPick_Tapped(object sender, EventArgs e)
        {
            if (this.IsPickBusy)
                return;

            this.IsPickBusy = true;
            var view = sender as View;
            // The tapped view's ClassId carries the border id as text.
            var borderId = view.ClassId.ToInt();
            await view.PlayAnimation();

            var border = this.Borders.Find(t => t.Id == borderId);
            if (border.IsActive)
            {
                if (!ExtensionManager.IsNull(this.BorderPicked))
                    this.BorderPicked(borderId);
                NavigationManager.PopupNavigateBack(this);
            }
            else
            {
                var tier = DatabaseManager.CurrentClient.GetBorder(border.Id).Tier;
                // Same name derivation as in OnAppearing, but passed to Purchase without
                // lowercasing.
                var purchaseName = border.Image.Remove(0, border.Image.LastIndexOf("/", border.Image.Length) + 1).Replace(".png", string.Empty);
                var result = await PagePropertyManager.BillingManager.Purchase(purchaseName, BillingManager.BillingType.InAppPurchase);
                if (result == BillingManager.BillingResult.Failed)
                {
                    NavigationManager.PopupNavigate(new MessagePopup("İşlem Başarısız", "Satın alma işlemi başarısız.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                }
                else if (result == BillingManager.BillingResult.Error)
                {
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Google play service bağlantısı kurulamıyor.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                }
                else if (result == BillingManager.BillingResult.Success)
                {
                    // IsActive raises a change notification, so the item updates in place without
                    // rebinding; the popup stays open and the user taps again to pick it.
                    this.Borders.ForEach((t) =>
                    {
                        if (t.Id == border.Id)
                            t.IsActive = true;
                    });
                    NavigationManager.PopupNavigate(new MessagePopup("İşlem Başarılı", "Teşekkürler.. Satın alma işlemi başarılı.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                }

                // Only this branch clears the flag; the owned-border branch closes the popup
                // instead.
                this.IsPickBusy = false;
            }
        }

        /// <summary>
        /// Closes without raising BorderPicked, so the caller's border is left as it was.
        /// </summary>
        private void Cancel_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }

        /// <summary>
        /// Item bound to the collection. Only IsActive notifies changes, because it is the only
        /// value changed after binding.
        /// </summary>
        class BorderCombine : BaseViewModel
        {
            public int Id { get; set; }
            public string Image { get; set; }
            public string Tier { get; set; }
            public bool IsSelected { get; set; }
            private bool isActive;
            public bool IsActive
            {
                get { return isActive; }
                set { SetProperty(ref isActive, value); }
            }

            public BorderCombine(int id, string image, string tier, bool isSelected, bool isActive)
            {
                this.Id = id;
                this.Image = image;
                this.Tier = tier;
                this.IsSelected = isSelected;
                this.IsActive = isActive;
            }
        }
    }
}
