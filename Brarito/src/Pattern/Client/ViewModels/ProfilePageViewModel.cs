/*
 * Backs a user profile page. Each time the page appears, it reads the stored user record and looks
 * up the avatar, border, background image and title from client data. It then builds three short
 * previews (favorites, watched, to-watch) by matching the user's list items against the full anime
 * list. The commands navigate back, to settings, to an anime page or to a full list page, and
 * logout asks for confirmation first. Every command's CanExecute returns false while the shared
 * IsBusy flag is set. The constructor also checks user data on the main thread and leaves the page
 * if the check answers "Wrong" while this page is still current.
 */
using Xamarin.Forms;
using Brarito.Shared;
using System.Linq;
using Brarito.Pattern.User.Models;
using System.Collections.Generic;
using Brarito.Pattern.Client.Models;
using System.Threading.Tasks;
using System.Windows.Input;
using Brarito.Pattern.Client.Popups;

namespace Brarito.Pattern.Client.ViewModels
{
    public class ProfilePageViewModel : MvvmHelpers.BaseViewModel
    {
        Avatar avatar;
        public Avatar Avatar
        {
            get => avatar;
            set => SetProperty(ref avatar, value);
        }

        Border border;
        public Border Border
        {
            get => border;
            set => SetProperty(ref border, value);
        }

        string background;
        public string Background
        {
            get => background;
            set => SetProperty(ref background, value);
        }

        string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        string nickName;
        public string Nickname
        {
            get => nickName;
            set => SetProperty(ref nickName, value);
        }

        string about;
        public string About
        {
            get => about;
            set => SetProperty(ref about, value);
        }

        /// <summary>
        /// Holds at most three entries, sorted by title; the full list is reached through
        /// FavoritesCommand. Watchings and Watcheds follow the same rule.
        /// </summary>
        List<Models.MainList.LayoutCombine> favorites;
        public List<Models.MainList.LayoutCombine> Favorites
        {
            get => favorites;
            set => SetProperty(ref favorites, value);
        }

        List<Models.MainList.LayoutCombine> watchings;
        public List<Models.MainList.LayoutCombine> Watchings
        {
            get => watchings;
            set => SetProperty(ref watchings, value);
        }

        List<Models.MainList.LayoutCombine> watcheds;
        public List<Models.MainList.LayoutCombine> Watcheds
        {
            get => watcheds;
            set => SetProperty(ref watcheds, value);
        }

        /// <summary>
        /// True when the user has more than three favorites, meaning the preview above hides some
        /// of them.
        /// </summary>
        bool isShowFavoriteAll;
        public bool IsShowFavoriteAll
        {
            get => isShowFavoriteAll;
            set => SetProperty(ref isShowFavoriteAll, value);
        }

        bool isShowWatchingAll;
        public bool IsShowWatchingAll
        {
            get => isShowWatchingAll;
            set => SetProperty(ref isShowWatchingAll, value);
        }

        bool isShowWatchedAll;
        public bool IsShowWatchedAll
        {
            get => isShowWatchedAll;
            set => SetProperty(ref isShowWatchedAll, value);
        }

        /// <summary>
        /// True when the user has no favorite items at all, counted from the stored list items.
        /// </summary>
        bool isEmptyFavorite;
        public bool IsEmptyFavorite
        {
            get => isEmptyFavorite;
            set => SetProperty(ref isEmptyFavorite, value);
        }

        bool isEmptyWatched;
        public bool IsEmptyWatched
        {
            get => isEmptyWatched;
            set => SetProperty(ref isEmptyWatched, value);
        }

        bool isEmptyWatching;
        public bool IsEmptyWatching
        {
            get => isEmptyWatching;
            set => SetProperty(ref isEmptyWatching, value);
        }


        /// <summary>
        /// Set at the end of the first OnAppearing, so later appearances wait 250 ms before
        /// reloading.
        /// </summary>
        bool isLoadedBefore;
        public ProfilePageViewModel(Page page)
        {
            // IsBusy is set and cleared around a synchronous navigation call, so it is false again
            // as soon as the call returns.
            BackCommand = new Command((sender) =>
            {
                IsBusy = true;
                NavigationManager.PageNavigateBack();
                IsBusy = false;
            }, (sender) => !IsBusy);
            LogoutCommand = new Command((sender) =>
            {
                IsBusy = true;
                var popup = new MessagePopup("Hesaptan çıkılıyor", "Hesaptan çıkmak istiyor musun ?", true, true, true,
                                            "Hesaptan çık", "img_logout", "Geri dön", "img_back");
                // Runs only when the popup closes. It leaves the page first, then awaits the
                // Google logout, deletes the stored user, and finally has the main page view model
                // re-run OnAppearing so it reloads after the user record is gone.
                popup.DialogClosed += async (isApply) =>
                {
                    if (isApply)
                    {
                        NavigationManager.PageNavigateBack();
                        await new GoogleAccountManager().Logout();
                        DatabaseManager.CurrentUser.DeleteAll();
                        PagePropertyManager.MainPageViewModel.OnAppearing();
                    }
                };
                NavigationManager.PopupNavigate(popup);
                IsBusy = false;
            }, (sender) => !IsBusy);

            SettingsCommand = new Command((sender) =>
            {
                IsBusy = true;
                NavigationManager.PageNavigate("UserSettingsPage");
                IsBusy = false;
            }, (sender) => !IsBusy);

            ContentCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                // The sender must be a CustomDataLayout. Its animation finishes before its Data is
                // handed to AnimePage.
                var view = sender as Brarito.Custom.Controls.CustomDataLayout;
                await view.PlayAnimation();
                NavigationManager.PageNavigate("AnimePage", view.Data);
                IsBusy = false;
            }, (sender) => !IsBusy);

            FavoritesCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                var view = sender as View;
                await view.PlayAnimation();
                // The three list commands differ only in the list name string passed to ListsPage.
                NavigationManager.PageNavigate("ListsPage", "Favoriler");
                IsBusy = false;
            }, (sender) => !IsBusy);

            WatchedsCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                var view = sender as View;
                await view.PlayAnimation();
                NavigationManager.PageNavigate("ListsPage", "İzlenenler");
                IsBusy = false;
            }, (sender) => !IsBusy);

            WatchingsCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                var view = sender as View;
                await view.PlayAnimation();
                NavigationManager.PageNavigate("ListsPage", "İzlenecekler");
                IsBusy = false;
            }, (sender) => !IsBusy);

            // Queued to run after the constructor returns. The CurrentPage comparison keeps a late
            // "Wrong" result from popping some other page the user has moved to meanwhile.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await UpdateManager.CheckUserdata();
                if (result == "Wrong" && NavigationManager.CurrentPage == page)
                {
                    NavigationManager.PageNavigateBack();
                }
            });
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; the properties fill in after the
        /// optional delay and the lookups finish.
        /// </summary>
        public async void OnAppearing()
        {
            if (isLoadedBefore)
            {
                await Task.Delay(250);
            }

            var user = DatabaseManager.CurrentUser.GetUserInfo();

            Avatar = DatabaseManager.CurrentClient.GetAvatar(user.ImageId);
            Border = DatabaseManager.CurrentClient.GetBorder(user.BorderId);

            var anime = DatabaseManager.CurrentClient.GetAnime(user.BackgroundId);
            // With no matching anime, Background keeps whatever value it had before.
            if (!ExtensionManager.IsNull(anime))
                Background = anime.Image;

            var title = DatabaseManager.CurrentClient.GetTitle(user.TitleId);
            Nickname = user.Nickname;
            // A missing title becomes an empty string rather than null.
            Title = !ExtensionManager.IsNull(title) ? title.Name : string.Empty;

            // The stored About value is passed through Compress.Deserialize before display; a
            // null-like value yields an empty string.
            About = !ExtensionManager.IsNull(user.About) ? Compress.Deserialize(user.About) : string.Empty;

            var items = DatabaseManager.CurrentUser.GetListsItemList();

            var favorites = items.FindAll(t => t.Type == ListsItem.ListType.Favorite);
            var watcheds = items.FindAll(t => t.Type == ListsItem.ListType.Watched);
            var watchings = items.FindAll(t => t.Type == ListsItem.ListType.Watching);

            List<Models.MainList.LayoutCombine> currentFavorites = new List<Models.MainList.LayoutCombine>();
            List<Models.MainList.LayoutCombine> currentWatcheds = new List<Models.MainList.LayoutCombine>();
            List<Models.MainList.LayoutCombine> currentWatchings = new List<Models.MainList.LayoutCombine>();

            // Each anime is tested against all three lists. An anime therefore appears at most
            // once per preview, even if several list items share its Id. Items whose MainId
            // matches no anime are left out of the previews.
            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(favorites.Find(t => t.MainId == item.Id)))
                    currentFavorites.Add(new Models.MainList.LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, Models.MainList.DataType.Null, 0));
                if (!ExtensionManager.IsNull(watchings.Find(t => t.MainId == item.Id)))
                    currentWatchings.Add(new Models.MainList.LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, Models.MainList.DataType.Null, 0));
                if (!ExtensionManager.IsNull(watcheds.Find(t => t.MainId == item.Id)))
                    currentWatcheds.Add(new Models.MainList.LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, Models.MainList.DataType.Null, 0));
            });

            // Sorts by title and keeps the first three; for example, five matched favorites show
            // the three alphabetically first.
            Favorites = currentFavorites.OrderBy(t => t.Title).Take(3).ToList();
            Watcheds = currentWatcheds.OrderBy(t => t.Title).Take(3).ToList();
            Watchings = currentWatchings.OrderBy(t => t.Title).Take(3).ToList();

            // Counts come from the raw list items, not the matched previews. For example, four
            // favorite items where one has no matching anime give three previews and
            // IsShowFavoriteAll true.
            IsShowFavoriteAll = items.FindAll(t => t.Type == ListsItem.ListType.Favorite).Count > 3;
            IsShowWatchedAll = items.FindAll(t => t.Type == ListsItem.ListType.Watched).Count > 3;
            IsShowWatchingAll = items.FindAll(t => t.Type == ListsItem.ListType.Watching).Count > 3;

            // Like the flags above, these use the raw item counts, so an item with no matching
            // anime still makes its list non-empty.
            IsEmptyFavorite = favorites.Count <= 0;
            IsEmptyWatched = watcheds.Count <= 0;
            IsEmptyWatching = watchings.Count <= 0;

            isLoadedBefore = true;
        }

        public ICommand BackCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand ContentCommand { get; }
        public ICommand FavoritesCommand { get; }
        public ICommand WatchedsCommand { get; }
        public ICommand WatchingsCommand { get; }
    }
}
