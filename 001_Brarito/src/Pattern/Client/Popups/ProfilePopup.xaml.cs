using Brarito.Custom.Controls;
using Brarito.Custom.Views;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Command = Xamarin.Forms.Command;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePopup : CustomPopup
    {
        private string backgroundImage;
        private bool isDisposed;
        private bool isSized;
        private List<ListsItem> listsItems;

        public ICommand ReadMoreCommand { get; }

        public ProfilePopup(int primaryId, int avatarId, int borderId, int backgroundId, string nickname, string title, string about, bool isListsHide)
        {
            InitializeComponent();

            // The command stays disabled while IsBusy is set, so repeated taps during the
            // animation cannot open several detail popups.
            ReadMoreCommand = new Command(async (sender) =>
            {
                IsBusy = true;

                CustomDataLayout view = sender as CustomDataLayout;

                await ExtensionManager.PlayAnimation(view);

                // The tapped item carries the anime id in its Data value; an id missing from the
                // local table opens nothing.
                Anime getAnimeQuote = DatabaseManager.CurrentClient.GetAnime(ExtensionManager.ToInt(view.Data));

                if (!ExtensionManager.IsNull(getAnimeQuote))
                    NavigationManager.PopupNavigate(new AnimeDetailPopup(getAnimeQuote.Title, getAnimeQuote.Description, getAnimeQuote.Image, getAnimeQuote.Categories));

                IsBusy = false;
            }, (sender) => !IsBusy);

            InitializeProfile(primaryId, avatarId, borderId, backgroundId, nickname, title, about, isListsHide);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Caps the popup at 525 units only once; after the first cap, later size passes keep
            // whatever height they get.
            if (Content.Height > 525 && !isSized)
            {
                isSized = true;

                Content.HeightRequest = 525;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Marks the popup closed so the pending profile request in InitializeProfile ignores
            // its result.
            isDisposed = true;
        }

        // Methods

        private async void InitializeProfile(int primaryId, int avatarId, int borderId, int backgroundId, string nickname, string title, string about, bool isListsHide)
        {
            this.nickname.Text = nickname;
            this.title.Text = title;
            // The about text arrives compressed and is unpacked before display; visibility below
            // is decided from the raw value.
            this.about.Text = Compress.Deserialize(about);

            // Hidden lists show only the notice, and the method returns before any request,
            // leaving listsItems null.
            hideListLayout.IsVisible = isListsHide;
            showFavoritesListLayout.IsVisible = !isListsHide;
            showWatchedsListLayout.IsVisible = !isListsHide;
            showWatchingsListLayout.IsVisible = !isListsHide;

            profile.Avatar = DatabaseManager.CurrentClient.GetAvatar(avatarId);
            profile.Border = DatabaseManager.CurrentClient.GetBorder(borderId);
            this.title.IsVisible = !ExtensionManager.IsNull(title);
            this.about.IsVisible = !ExtensionManager.IsNull(about);

            Anime getAnime = DatabaseManager.CurrentClient.GetAnime(backgroundId);

            if (!ExtensionManager.IsNull(getAnime))
                background.Source = backgroundImage = getAnime.Image;

            if (isListsHide)
                return;

            loading.IsLoading = true;
            listLayout.IsVisible = false;

            string getProfile = await ServiceManager.PostRequest("ProfileShow", ExtensionManager.ToTransfer(primaryId.ToString()));

            // Holds the lists back for a fixed second after the response arrives, so the loading
            // indicator stays up at least that long even when the server answers quickly.
            await Task.Delay(1000);

            // OnDisappearing sets this flag, so a response that arrives after the popup has closed
            // is dropped instead of updating or warning from a page that is gone.
            if (isDisposed)
                return;

            // Warning Request

            if (ExtensionManager.IsNull(getProfile))
            {
                // On a failed request the list area stays hidden and listsItems stays null, so
                // only the warning is shown.
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Profil bilgileri şuan yüklenemiyor. Lütfen internet bağlantını kontrol edip, tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                loading.IsLoading = false;

                return;
            }

            // The server answers with one flat list for all three kinds; each entry's Type says
            // which list it belongs to.
            listsItems = ExtensionManager.DeserializeWithJson<List<ListsItem>>(getProfile);

            List<ListsItem> favorites = listsItems.FindAll(t => t.Type == ListsItem.ListType.Favorite);
            List<ListsItem> watcheds = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watched);
            List<ListsItem> watchings = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watching);

            List<LayoutCombine> currentFavorites = new List<LayoutCombine>();
            List<LayoutCombine> currentWatcheds = new List<LayoutCombine>();
            List<LayoutCombine> currentWatchings = new List<LayoutCombine>();

            // Entries are matched against the local anime table by MainId, so an id the local
            // table lacks is silently left out of every preview and full list.
            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(favorites.Find(t => t.MainId == item.Id)))
                    currentFavorites.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));

                if (!ExtensionManager.IsNull(watchings.Find(t => t.MainId == item.Id)))
                    currentWatchings.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));

                if (!ExtensionManager.IsNull(watcheds.Find(t => t.MainId == item.Id)))
                    currentWatcheds.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            // Previews show at most three titles in alphabetical order; the full list popups keep
            // the order of the local anime table.
            Xamarin.Forms.BindableLayout.SetItemsSource(favoritesLayout, currentFavorites.OrderBy(t => t.Title).Take(3).ToList());
            Xamarin.Forms.BindableLayout.SetItemsSource(watchedsLayout, currentWatcheds.OrderBy(t => t.Title).Take(3).ToList());
            Xamarin.Forms.BindableLayout.SetItemsSource(watchingsLayout, currentWatchings.OrderBy(t => t.Title).Take(3).ToList());

            // The "show all" link counts server entries, not matched titles, so it can appear even
            // when three or fewer of them exist locally.
            showFavoritesAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Favorite).Count > 3;
            showWatchedsAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watched).Count > 3;
            showWatchingsAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watching).Count > 3;


            // Empty markers also go by the server counts, so a list whose entries all miss the
            // local table shows neither titles nor the empty marker.
            emptyFavorites.IsVisible = favorites.Count <= 0;
            emptyWatcheds.IsVisible = watcheds.Count <= 0;
            emptyWatchings.IsVisible = watchings.Count <= 0;

            loading.IsLoading = false;
            listLayout.IsVisible = true;
        }

        /// <summary>
        /// Relies on listsItems having been loaded; the link is only made visible after a
        /// successful load.
        /// </summary>
        private async void FavoritesAll_Tapped(object sender, EventArgs e)
        {
            // IsBusy guards against a second tap while the press animation is still playing.
            if (IsBusy)
                return;

            IsBusy = true;

            await ExtensionManager.PlayAnimation(sender as Xamarin.Forms.View);

            List<LayoutCombine> currentFavorites = new List<LayoutCombine>();

            List<ListsItem> favorites = listsItems.FindAll(t => t.Type == ListsItem.ListType.Favorite).ToList();

            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(favorites.Find(t => t.MainId == item.Id)))
                    currentFavorites.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            NavigationManager.PopupNavigate(new ProfileListPopup("Favoriler", backgroundImage, currentFavorites));

            IsBusy = false;
        }

        private async void WatchedsAll_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await ExtensionManager.PlayAnimation(sender as Xamarin.Forms.View);

            List<LayoutCombine> currentWatcheds = new List<LayoutCombine>();

            List<ListsItem> watcheds = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watched).ToList();

            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(watcheds.Find(t => t.MainId == item.Id)))
                    currentWatcheds.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            NavigationManager.PopupNavigate(new ProfileListPopup("İzlenenler", backgroundImage, currentWatcheds));

            IsBusy = false;
        }

        private async void WatchingsAll_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await ExtensionManager.PlayAnimation(sender as Xamarin.Forms.View);

            List<LayoutCombine> currentWatchings = new List<LayoutCombine>();

            List<ListsItem> watchings = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watching).ToList();

            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(watchings.Find(t => t.MainId == item.Id)))
                    currentWatchings.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            NavigationManager.PopupNavigate(new ProfileListPopup("İzlenecekler", backgroundImage, currentWatchings));

            IsBusy = false;
        }

        private void Back_ClickTapped(object Data) => NavigationManager.PopupNavigateBack(this);
    }
}
