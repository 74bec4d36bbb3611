using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using MvvmHelpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.ViewModels
{
    /// <summary>
    /// The home page: the featured carousel and the five rows, all read from the local databases.
    /// The rows keep their collections, which MainPage binds once, and are refilled in place.
    /// </summary>
    public class MainPageViewModel : BaseViewModel
    {
        private bool isRefreshing;
        private bool isNotification;
        private List<LayoutCarousel> carousels;

        // Group names are the ListsPage queries, so "see all" opens the same list.
        private readonly LayoutGroup lastWatched = new LayoutGroup("Son izlediklerim", false, new ObservableCollection<LayoutCombine>());
        private readonly LayoutGroup lastAddedEpisodes = new LayoutGroup("Yeni eklenen bölümler", false, new ObservableCollection<LayoutCombine>());
        private readonly LayoutGroup lastAddedAnimes = new LayoutGroup("En son eklenenler", false, new ObservableCollection<LayoutCombine>());
        private readonly LayoutGroup popularAnimes = new LayoutGroup("Popüler olanlar", false, new ObservableCollection<LayoutCombine>());
        private readonly LayoutGroup suggestions = new LayoutGroup("Senin için öneriler", false, new ObservableCollection<LayoutCombine>());

        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }
        public bool IsNotification { get => isNotification; set => SetProperty(ref isNotification, value); }
        public List<LayoutCarousel> Carousels { get => carousels; set => SetProperty(ref carousels, value); }
        public List<LayoutGroup> LayoutGroups { get; }
        /// <summary>
        /// Set by MainPage: the row of the last watched episodes, scrolled back to its newest one
        /// on every reload.
        /// </summary>
        public CollectionView LastWatchedCollection { get; set; }

        public ICommand RefreshCommand { get; }
        public ICommand CarouselCommand { get; }
        public ICommand ListCommand { get; }
        public ICommand ShowListCommand { get; }
        public ICommand MenuCommand { get; }
        public ICommand ProfileCommand { get; }
        public ICommand NotificationCommand { get; }
        public ICommand SearchCommand { get; }

        public MainPageViewModel()
        {
            LayoutGroups = new List<LayoutGroup> { lastWatched, lastAddedEpisodes, lastAddedAnimes, popularAnimes, suggestions };

            RefreshCommand = new Command(async () =>
            {
                // The catalogue and the user data are fetched again; a failure keeps the stored ones.
                await InitializeManager.InitializeAll();
                await UpdateManager.CheckUserdata();
                OnAppearing();
                IsRefreshing = false;
            });
            CarouselCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                Frame frame = sender as Frame;
                await frame.PlayAnimation();
                // A carousel's LayoutId is the id of the anime it shows.
                LayoutCarousel carousel = Carousels.Find(t => t.Id == frame.ClassId.ToInt());
                NavigationManager.PageNavigate("AnimePage", carousel.LayoutId.ToString());
                IsBusy = false;
            }, (sender) => !IsBusy);
            ListCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                CustomDataLayout view = sender as CustomDataLayout;
                await view.PlayAnimation();
                // As on ListsPage: episode rows play the episode, the other rows open the anime.
                LayoutGroup group = LayoutGroups.Find(t => t.Items.Contains(view.BindingContext as LayoutCombine));
                if (group == lastWatched || group == lastAddedEpisodes)
                    await OpenEpisode(view.Data, view.DataSecondary);
                else
                    NavigationManager.PageNavigate("AnimePage", view.Data);
                IsBusy = false;
            }, (sender) => !IsBusy);
            ShowListCommand = new Command((groupName) => NavigationManager.PageNavigate("ListsPage", groupName.ToString()));
            MenuCommand = new Command(() => PagePropertyManager.Current.FlyoutIsPresented = true);
            ProfileCommand = new Command(async () =>
            {
                if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
                    await AccountManager.UserAuth(true);
                else
                    NavigationManager.PageNavigate("ProfilePage");
            });
            // The notification list comes with its own page.
            NotificationCommand = new Command(() => NavigationManager.PageNavigate("NotificationPage"));
            SearchCommand = new Command(() => NavigationManager.PageNavigate("SearchPage"));
        }

        /// <summary>
        /// Reloads everything from the local databases; runs on every appearance of MainPage and
        /// after the user data changed.
        /// </summary>
        public void OnAppearing()
        {
            Carousels = DatabaseManager.CurrentClient.GetCarouselList();
            Fill(lastWatched, DatabaseManager.CurrentUser.GetLastWatchedList().OrderByDescending(t => t.Order));
            Fill(lastAddedEpisodes, DatabaseManager.CurrentClient.GetCombineList(DataType.LastAddedEpisode).OrderByDescending(t => t.EpisodeId));
            Fill(lastAddedAnimes, DatabaseManager.CurrentClient.GetCombineList(DataType.LastAddedAnime));
            Fill(popularAnimes, DatabaseManager.CurrentClient.GetCombineList(DataType.Popular).OrderByDescending(t => t.LayoutId));
            Fill(suggestions, DatabaseManager.CurrentClient.GetSuggestionList());
            IsNotification = DatabaseManager.CurrentClient.GetNotificationList().Any(t => !t.IsShowed && !t.IsDeleted);

            if (lastWatched.IsVisible && !LastWatchedCollection.IsNull())
                LastWatchedCollection.ScrollTo(0);
        }

        private void Fill(LayoutGroup group, IEnumerable<LayoutCombine> items)
        {
            group.Items.Clear();
            foreach (var item in items)
                group.Items.Add(item);
            // An empty row is hidden with its header.
            group.IsVisible = group.Items.Count > 0;
        }

        /// <summary>
        /// Same flow as ListsPageViewModel.ClickCommand: the anime's current episode list is
        /// fetched, then the player opens with "sourceType,animeId,episodeId". NotificationPage
        /// opens its episodes through it too.
        /// </summary>
        public async Task OpenEpisode(string mainId, string episodeId)
        {
            LoadingPopup loading = new LoadingPopup();
            NavigationManager.PopupNavigate(loading);
            var content = await InitializeManager.GetContent(mainId.ToInt());
            loading.Dispose();

            if (content.Item4 == "Connection Failed")
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası",
                "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else if (content.Item4 == "Anime Is Null")
                NavigationManager.PopupNavigate(new MessagePopup("Anime bulunamadı",
                "Bu anime bulunamadı! Bakım için kaldırılmış olabilir, lütfen gün içerisinde tekrar dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else if (content.Item1.Find(t => t.Id == episodeId.ToInt()).IsNull())
                NavigationManager.PopupNavigate(new MessagePopup("Bölüm bulunamadı",
                "Bu bölüm kaldırılmış veya değiştirilmiş. Lütfen bölümü anime sayfasından açmayı dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else
            {
                NavigationManager.CurrentContentList = content.Item1;
                NavigationManager.PageNavigate("PlayerPage", string.Format("{0},{1},{2}", VideoPlayerLibrary.SourceType.Uri, mainId, episodeId));
            }
        }
    }
}
