/*
 * Lists the current client's titles, marks each as owned when an in-app purchase exists whose
 * product id is "title_" plus the lowercased name, and lets the user pick an owned title or buy
 * one they lack. Loading runs once, on the first appearance, and stops early if the popup has
 * closed while the purchase query was pending. Taps are handled one at a time through IsPickBusy.
 * Picking an owned title raises TitlePicked and closes the popup. A successful purchase marks that
 * entry active, and the bound view updates through property change notification.
 */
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
    public partial class TitlePickPopup : Custom.Views.CustomPopup
    {
        public delegate void TitlePickDelegate(int titleId);
        public event TitlePickDelegate TitlePicked;

        /// <summary>
        /// isLoaded keeps the list from being rebuilt on later appearances. isDisposed is set on
        /// disappearing so the pending load can stop.
        /// </summary>
        private bool isLoaded = false, isDisposed = false;
        private int TitleId { get; }
        private bool IsPickBusy { get; set; }
        private List<TitleCombine> Titles { get; }
        public TitlePickPopup(int titleId)
        {
            InitializeComponent();
            this.TitleId = titleId;
            this.Titles = new List<TitleCombine>();
        }

        #region Core Methods
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (isLoaded)
            {
                return;
            }
            isLoaded = true;

            // A null result is treated below as a failed store connection.
            IEnumerable<InAppBillingPurchase> inAppItems = await PagePropertyManager.BillingManager.GetPurchase(BillingManager.BillingType.InAppPurchase);
            // The query is awaited, so the popup may already be gone; in that case nothing more is
            // built or shown.
            if (isDisposed)
            {
                return;
            }

            if (inAppItems == null)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Google play store bağlantısı kurulamıyor!", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                NavigationManager.PopupNavigateBack(this);
                return;
            }

            DatabaseManager.CurrentClient.GetTitleList().ForEach(t => {
                // For example, a title named "Gold" is active only if some purchase has product id
                // "title_gold".
                bool isActive = !inAppItems.ToList().Find(o => o.ProductId == string.Format("title_{0}", t.Name.ToLower())).IsNull();
                // Only an owned title can be selected, so a TitleId pointing at an unowned title
                // selects nothing.
                bool isSelected = isActive && t.Id == TitleId;
                this.Titles.Add(new TitleCombine(t.Id, t.Name, isSelected, isActive));
            });

            this.collection.ItemsSource = this.Titles;

            // The scroll uses TitleId whether or not that title is owned.
            TitleCombine currentTitle = this.Titles.Find(t => t.Id == TitleId);
            if (!currentTitle.IsNull())
            {
                this.collection.ScrollTo(currentTitle, ScrollToPosition.MakeVisible, false);
            }

            // The loader is hidden after a short pause, once the list and scroll position are set.
            await Task.Delay(250);
            this.loading.IsLoading = false;
            this.collection.IsVisible = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.isDisposed = true;
        }
        #endregion

        #region Methods
        private async void TitlePick_Tapped(object sender, EventArgs e)
        {
            if (IsPickBusy)
            {
                return;
            }
            IsPickBusy = true;

            // The tapped view's ClassId holds the title id as text.
            View pickedItem = (View)sender;

            int pickedItemId = pickedItem.ClassId.ToInt();
            await pickedItem.PlayAnimation();

            TitleCombine title = this.Titles.Find(t => t.Id == pickedItemId);

            // For an owned title, the event fires before the popup closes, and IsPickBusy is not
            // reset because the popup goes away.
            if (title.IsActive)
            {
                if (!TitlePicked.IsNull())
                {
                    TitlePicked(pickedItemId);
                }
                NavigationManager.PopupNavigateBack(this);
                return;
            }

            // Built the same way as the ownership check during loading, so a bought title matches
            // on the next load.
            string purchaseProductCode = string.Format("title_{0}", title.Name.ToLower());
            BillingManager.BillingResult result = await PagePropertyManager.BillingManager.Purchase(purchaseProductCode, BillingManager.BillingType.InAppPurchase);

            if (result == BillingManager.BillingResult.Failed)
            {
                NavigationManager.PopupNavigate(new MessagePopup("İşlem başarısız", "Satın alma işlemi başarısız.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
            }
            else if (result == BillingManager.BillingResult.Error)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Google play service bağlantısı kurulamıyor.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
            }
            else if (result == BillingManager.BillingResult.Success)
            {
                // Only IsActive changes, and the popup stays open, so the user taps again to pick
                // the newly bought title.
                this.Titles.ForEach(t =>
                {
                    if(t.Id == title.Id)
                    {
                        t.IsActive = true;
                    }
                });
                NavigationManager.PopupNavigate(new MessagePopup("İşlem Başarılı", "Teşekkürler.. Satın alma işlemi başarılı.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
            }

            // Reached after every purchase outcome, so further taps are accepted again.
            IsPickBusy = false;
        }
        #endregion

        #region Core Method Invokers
        private void Cancel_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }
        #endregion

        private class TitleCombine : BaseViewModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool IsSelected { get; set; }

            private bool isActive;
            /// <summary>
            /// Only IsActive raises change notifications; the other properties are set once in the
            /// constructor.
            /// </summary>
            public bool IsActive { get => isActive; set => SetProperty(ref isActive, value); }

            public TitleCombine(int id, string name, bool isSelected, bool isActive)
            {
                this.Id = id;
                this.Name = name;
                this.IsSelected = isSelected;
                this.IsActive = isActive;
            }
        }
    }
}
