/*
 * Shows another user's profile in a popup. The constructor builds the whole view tree in code and
 * wires a read-more command. It then starts InitializeProfile, which fills the labels and images
 * from local client data. Unless the user hides their lists, it also fetches those lists from the
 * server, matches them against the locally known anime list and previews three titles per list.
 * The "see all" tap handlers rebuild a full matched list from the stored server items and open a
 * list popup. IsBusy keeps taps from overlapping, and isDisposed stops the pending load from
 * touching controls once the popup has disappeared.
 */
using Brarito.Custom.Controls;
using Brarito.Custom.Views;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Command = Xamarin.Forms.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePopup : CustomPopup
    {
        /// <summary>
        /// Image of the background anime. It is reused as the backdrop of the list popups, and
        /// stays null when the background id is not found locally.
        /// </summary>
        private string backgroundImage;
        /// <summary>
        /// Set when the popup disappears. InitializeProfile checks it after its network wait.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Makes the height cap in OnSizeAllocated apply only on the first oversized layout pass.
        /// </summary>
        private bool isSized;
        /// <summary>
        /// Server list entries. They are assigned only after a successful response, and the "see
        /// all" rows sit inside listLayout, which is shown only after that point.
        /// </summary>
        private List<ListsItem> listsItems;
        private CachedImage background;
        private CustomActivityIndicator loading;
        private CustomProfileImage profile;
        private Label nickname;
        private Label title;
        private Label about;
        private StackLayout listLayout;
        private StackLayout hideListLayout;
        private StackLayout showFavoritesListLayout;
        private Label emptyFavorites;
        private StackLayout favoritesLayout;
        private StackLayout showFavoritesAllLayout;
        private StackLayout showWatchedsListLayout;
        private Label emptyWatcheds;
        private StackLayout watchedsLayout;
        private StackLayout showWatchedsAllLayout;
        private StackLayout showWatchingsListLayout;
        private Label emptyWatchings;
        private StackLayout watchingsLayout;
        private StackLayout showWatchingsAllLayout;

        /// <summary>
        /// Bound by each list row through a FindAncestor binding. Its parameter is the tapped row
        /// itself.
        /// </summary>
        public ICommand ReadMoreCommand { get; }

        public ProfilePopup(int primaryId, int avatarId, int borderId, int backgroundId, string nickname, string title, string about, bool isListsHide)
        {
            // Must run first, because it creates every control field that InitializeProfile writes
            // to.
            InitializeComponent();

            ReadMoreCommand = new Command(async (sender) =>
            {
                IsBusy = true;

                // The row's Data holds the bound MainId. It is converted to an int to look up the
                // anime locally, and nothing opens when that lookup finds nothing.
                CustomDataLayout view = sender as CustomDataLayout;

                await ExtensionManager.PlayAnimation(view);

                Anime anime = DatabaseManager.CurrentClient.GetAnime(ExtensionManager.ToInt(view.Data));

                if (!ExtensionManager.IsNull(anime))
                    NavigationManager.PopupNavigate(new AnimeDetailPopup(anime.Title, anime.Description, anime.Image, anime.Categories));

                IsBusy = false;
            }, (sender) => !IsBusy);

            // Not awaited. The popup appears at once, and the lists fill in later.
            InitializeProfile(primaryId, avatarId, borderId, backgroundId, nickname, title, about, isListsHide);
        }

        /// <summary>
        /// Builds the view only. No profile data is loaded and ReadMoreCommand stays null.
        /// </summary>
        public ProfilePopup()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Caps the content height once. For example, content measuring 700 gets a
            // HeightRequest of 525 and the inner scroll view handles the overflow, while content
            // of 400 is left alone.
            if (Content.Height > 525 && !isSized)
            {
                isSized = true;

                Content.HeightRequest = 525;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            isDisposed = true;
        }

        // Methods

        private async void InitializeProfile(int primaryId, int avatarId, int borderId, int backgroundId, string nickname, string title, string about, bool isListsHide)
        {
            // Fills the header synchronously. Only the list section waits on the network.
            this.nickname.Text = nickname;
            this.title.Text = title;
            // The about text arrives compressed and is restored here. The visibility test below
            // checks the raw argument, not the restored text.
            this.about.Text = Compress.Deserialize(about);

            // The lock notice and the three list sections are mutually exclusive.
            hideListLayout.IsVisible = isListsHide;
            showFavoritesListLayout.IsVisible = !isListsHide;
            showWatchedsListLayout.IsVisible = !isListsHide;
            showWatchingsListLayout.IsVisible = !isListsHide;

            profile.Avatar = DatabaseManager.CurrentClient.GetAvatar(avatarId);
            profile.Border = DatabaseManager.CurrentClient.GetBorder(borderId);
            this.title.IsVisible = !ExtensionManager.IsNull(title);
            this.about.IsVisible = !ExtensionManager.IsNull(about);

            // When the background anime is not in the local list, the header stays without an
            // image.
            Anime backgroundAnime = DatabaseManager.CurrentClient.GetAnime(backgroundId);

            if (!ExtensionManager.IsNull(backgroundAnime))
                background.Source = backgroundImage = backgroundAnime.Image;

            // Hidden lists need no request, so the spinner is never started.
            if (isListsHide)
                return;

            // Hides the lists while loading so their empty and "see all" states cannot show stale
            // values.
            loading.IsLoading = true;
            listLayout.IsVisible = false;

            string profileResponse = await ServiceManager.PostRequest("ProfileShow", ExtensionManager.ToTransfer(primaryId.ToString()));

            // Adds a fixed one-second pause after the response arrives. The isDisposed check below
            // covers a popup closed during the request or during this pause.
            await Task.Delay(1000);

            if (isDisposed)
                return;

            // Warning Request

            if (ExtensionManager.IsNull(profileResponse))
            {
                // On failure listLayout stays hidden and listsItems stays null, so the "see all"
                // handlers cannot be reached.
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Profil bilgileri şuan yüklenemiyor. Lütfen internet bağlantını kontrol edip, tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                loading.IsLoading = false;

                return;
            }

            listsItems = ExtensionManager.DeserializeWithJson<List<ListsItem>>(profileResponse);

            List<ListsItem> favorites = listsItems.FindAll(t => t.Type == ListsItem.ListType.Favorite);
            List<ListsItem> watcheds = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watched);
            List<ListsItem> watchings = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watching);

            List<LayoutCombine> currentFavorites = new List<LayoutCombine>();
            List<LayoutCombine> currentWatcheds = new List<LayoutCombine>();
            List<LayoutCombine> currentWatchings = new List<LayoutCombine>();

            // Walks the local anime list, so output follows local order. Entries whose MainId is
            // unknown locally are dropped, and duplicate server entries yield one row per anime.
            DatabaseManager.CurrentClient.GetAnimeList().ForEach(item =>
            {
                if (!ExtensionManager.IsNull(favorites.Find(t => t.MainId == item.Id)))
                    currentFavorites.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));

                if (!ExtensionManager.IsNull(watchings.Find(t => t.MainId == item.Id)))
                    currentWatchings.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));

                if (!ExtensionManager.IsNull(watcheds.Find(t => t.MainId == item.Id)))
                    currentWatcheds.Add(new LayoutCombine(item.Id, 0, item.Title, string.Empty, item.Image, DataType.Null, 0));
            });

            // Preview rows are sorted by title and cut to three. For example, five matched
            // favorites show the first three alphabetically.
            Xamarin.Forms.BindableLayout.SetItemsSource(favoritesLayout, currentFavorites.OrderBy(t => t.Title).Take(3).ToList());
            Xamarin.Forms.BindableLayout.SetItemsSource(watchedsLayout, currentWatcheds.OrderBy(t => t.Title).Take(3).ToList());
            Xamarin.Forms.BindableLayout.SetItemsSource(watchingsLayout, currentWatchings.OrderBy(t => t.Title).Take(3).ToList());

            // Counts come from the server entries, not the matched rows. Four favorite entries
            // with only two known locally still show "see all" above two rows.
            showFavoritesAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Favorite).Count > 3;
            showWatchedsAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watched).Count > 3;
            showWatchingsAllLayout.IsVisible = listsItems.FindAll(t => t.Type == ListsItem.ListType.Watching).Count > 3;


            // Also based on server counts, so a list whose entries are all unknown locally shows
            // neither the empty notice nor any row.
            emptyFavorites.IsVisible = favorites.Count <= 0;
            emptyWatcheds.IsVisible = watcheds.Count <= 0;
            emptyWatchings.IsVisible = watchings.Count <= 0;

            loading.IsLoading = false;
            listLayout.IsVisible = true;
        }

        /// <summary>
        /// Unlike the preview, the full list is not sorted; it keeps the local anime list order.
        /// </summary>
        private async void FavoritesAll_Tapped(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            // Set before the animation await so a second tap during the animation returns early.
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

        /// <summary>
        /// Same flow as FavoritesAll_Tapped for watched entries.
        /// </summary>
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

        /// <summary>
        /// Same flow as FavoritesAll_Tapped for entries the user plans to watch.
        /// </summary>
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

        private static Style GetStyle(string key)
        {
            // The key must exist in the application resources, because a missing key makes the
            // dictionary indexer throw.
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// The header is a 400-high grid with a blurred image under three gradient overlays. The
        /// content's top margin of -405 pulls the profile and lists up over that header. Each list
        /// gets its own ItemTemplate loader, whose slots 6 and 7 are filled only after the scroll
        /// view and container exist.
        /// </summary>
        private void InitializeComponent()
        {
            var frame = new Frame
            {
                Style = GetStyle("PrimaryFrame"),
                CornerRadius = 10f,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 325,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Header with blurred picture and fading overlays
            var header = new Grid { HeightRequest = 400 };

            background = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            background.Transformations.Add(new BlurredTransformation { Radius = 5 });
            header.Children.Add(background);

            var rightFadeStop = new GradientStop { Offset = 1f };
            rightFadeStop.SetAppThemeColor(GradientStop.ColorProperty, Color.FromHex("#b0ffffff"), Color.FromHex("#e014131d"));
            var rightFade = new BoxView
            {
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(1, 0),
                    GradientStops =
                    {
                        new GradientStop { Color = new Color(0, 0, 0, 0), Offset = 0.1f },
                        rightFadeStop
                    }
                }
            };
            header.Children.Add(rightFade);

            var leftFadeStop = new GradientStop { Offset = 0.1f };
            leftFadeStop.SetAppThemeColor(GradientStop.ColorProperty, Color.FromHex("#b0ffffff"), Color.FromHex("#e014131d"));
            var leftFade = new BoxView
            {
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(1, 0),
                    GradientStops =
                    {
                        leftFadeStop,
                        new GradientStop { Color = new Color(0, 0, 0, 0), Offset = 1f }
                    }
                }
            };
            header.Children.Add(leftFade);

            var bottomFadeTopStop = new GradientStop { Offset = 0.1f };
            bottomFadeTopStop.SetAppThemeColor(GradientStop.ColorProperty, Color.FromHex("#10ffffff"), Color.FromHex("#1014131d"));
            var bottomFadeBottomStop = new GradientStop { Offset = 1f };
            bottomFadeBottomStop.SetAppThemeColor(GradientStop.ColorProperty, Color.FromHex("#ffffffff"), Color.FromHex("#ff14131d"));
            var bottomFade = new BoxView
            {
                Background = new LinearGradientBrush
                {
                    EndPoint = new Point(0, 1),
                    GradientStops = { bottomFadeTopStop, bottomFadeBottomStop }
                }
            };
            header.Children.Add(bottomFade);

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(header);

            var contentLayout = new StackLayout
            {
                Margin = new Thickness(10, -405, 10, 15),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Fill
            };

            // Top bar
            var topBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(-5, 5, 10, 5)
            };
            var backButton = new CustomIconButton();
            backButton.SetValue(CustomIconButton.IconProperty, "img_back");
            backButton.ClickTapped += Back_ClickTapped;
            topBar.Children.Add(backButton);

            loading = new CustomActivityIndicator
            {
                Style = GetStyle("DefaultActivityIndicator"),
                HeightRequest = 28,
                WidthRequest = 28,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            loading.SetValue(CustomActivityIndicator.IsLoadingProperty, false);
            topBar.Children.Add(loading);
            contentLayout.Children.Add(topBar);

            // Profile info
            var profileLayout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -5, 0, 10)
            };
            profile = new CustomProfileImage();
            profileLayout.Children.Add(profile);

            nickname = new Label
            {
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            profileLayout.Children.Add(nickname);

            title = new Label
            {
                Style = GetStyle("SecondaryLabel"),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            profileLayout.Children.Add(title);

            about = new Label
            {
                Style = GetStyle("SecondaryLabel"),
                FontSize = 14,
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            profileLayout.Children.Add(about);
            contentLayout.Children.Add(profileLayout);

            // Lists
            listLayout = new StackLayout { Spacing = 15 };

            hideListLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center };
            hideListLayout.Children.Add(new CustomSeparator { HeightRequest = 1 });
            var hiddenRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 5)
            };
            hiddenRow.Children.Add(new CustomIcon { Source = "img_lock_outline", HeightRequest = 17 });
            hiddenRow.Children.Add(new Label
            {
                Text = "Bu kullanıcı listelerini gizlemiş.",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            hideListLayout.Children.Add(hiddenRow);
            listLayout.Children.Add(hideListLayout);

            // Favorites
            showFavoritesListLayout = new StackLayout();
            showFavoritesListLayout.Children.Add(new CustomSeparator { HeightRequest = 1 });
            var favoritesHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 5)
            };
            favoritesHeader.Children.Add(new CustomIcon { Source = "img_favorite", HeightRequest = 23 });
            favoritesHeader.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "Favori animeleri",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showFavoritesListLayout.Children.Add(favoritesHeader);

            emptyFavorites = new Label
            {
                Text = "Henüz herhangi bir favori anime yok.",
                FontAttributes = FontAttributes.Italic
            };
            showFavoritesListLayout.Children.Add(emptyFavorites);

            favoritesLayout = new StackLayout { Margin = new Thickness(5, 0, 0, 3) };
            var favoritesLoader = new ItemTemplate { root = this };
            var favoritesTemplate = new DataTemplate(favoritesLoader.LoadDataTemplate);
            favoritesLoader.parentValues = new object[] { favoritesTemplate, favoritesLayout, showFavoritesListLayout, listLayout, contentLayout, rootLayout, null, null, frame, this };
            BindableLayout.SetItemTemplate(favoritesLayout, favoritesTemplate);
            showFavoritesListLayout.Children.Add(favoritesLayout);

            showFavoritesAllLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };
            var favoritesAllTap = new TapGestureRecognizer();
            favoritesAllTap.Tapped += FavoritesAll_Tapped;
            showFavoritesAllLayout.GestureRecognizers.Add(favoritesAllTap);
            showFavoritesAllLayout.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "Tümünü gör",
                FontSize = 14,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showFavoritesAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28 });
            showFavoritesListLayout.Children.Add(showFavoritesAllLayout);
            listLayout.Children.Add(showFavoritesListLayout);

            // Watched
            showWatchedsListLayout = new StackLayout();
            showWatchedsListLayout.Children.Add(new CustomSeparator { HeightRequest = 1 });
            var watchedsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 5)
            };
            watchedsHeader.Children.Add(new CustomIcon { Source = "img_watched", HeightRequest = 23 });
            watchedsHeader.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "İzlediği animeler",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showWatchedsListLayout.Children.Add(watchedsHeader);

            emptyWatcheds = new Label
            {
                Text = "Henüz herhangi bir izlenen anime yok.",
                FontAttributes = FontAttributes.Italic
            };
            showWatchedsListLayout.Children.Add(emptyWatcheds);

            watchedsLayout = new StackLayout { Margin = new Thickness(5, 0, 0, 3) };
            var watchedsLoader = new ItemTemplate { root = this };
            var watchedsTemplate = new DataTemplate(watchedsLoader.LoadDataTemplate);
            watchedsLoader.parentValues = new object[] { watchedsTemplate, watchedsLayout, showWatchedsListLayout, listLayout, contentLayout, rootLayout, null, null, frame, this };
            BindableLayout.SetItemTemplate(watchedsLayout, watchedsTemplate);
            showWatchedsListLayout.Children.Add(watchedsLayout);

            showWatchedsAllLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };
            var watchedsAllTap = new TapGestureRecognizer();
            watchedsAllTap.Tapped += WatchedsAll_Tapped;
            showWatchedsAllLayout.GestureRecognizers.Add(watchedsAllTap);
            showWatchedsAllLayout.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "Tümünü gör",
                FontSize = 14,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showWatchedsAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28 });
            showWatchedsListLayout.Children.Add(showWatchedsAllLayout);
            listLayout.Children.Add(showWatchedsListLayout);

            // Plan to watch
            showWatchingsListLayout = new StackLayout();
            showWatchingsListLayout.Children.Add(new CustomSeparator { HeightRequest = 1 });
            var watchingsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 5)
            };
            watchingsHeader.Children.Add(new CustomIcon { Source = "img_watching", HeightRequest = 23 });
            watchingsHeader.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "İzlemeyi düşünüyor",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showWatchingsListLayout.Children.Add(watchingsHeader);

            emptyWatchings = new Label
            {
                Text = "Henüz herhangi bir izlenecek anime yok.",
                FontAttributes = FontAttributes.Italic
            };
            showWatchingsListLayout.Children.Add(emptyWatchings);

            watchingsLayout = new StackLayout { Margin = new Thickness(5, 0, 0, 3) };
            var watchingsLoader = new ItemTemplate { root = this };
            var watchingsTemplate = new DataTemplate(watchingsLoader.LoadDataTemplate);
            watchingsLoader.parentValues = new object[] { watchingsTemplate, watchingsLayout, showWatchingsListLayout, listLayout, contentLayout, rootLayout, null, null, frame, this };
            BindableLayout.SetItemTemplate(watchingsLayout, watchingsTemplate);
            showWatchingsListLayout.Children.Add(watchingsLayout);

            showWatchingsAllLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3
            };
            var watchingsAllTap = new TapGestureRecognizer();
            watchingsAllTap.Tapped += WatchingsAll_Tapped;
            showWatchingsAllLayout.GestureRecognizers.Add(watchingsAllTap);
            showWatchingsAllLayout.Children.Add(new Label
            {
                Style = GetStyle("TitleLabel"),
                Text = "Tümünü gör",
                FontSize = 14,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            showWatchingsAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28 });
            showWatchingsListLayout.Children.Add(showWatchingsAllLayout);
            listLayout.Children.Add(showWatchingsListLayout);

            contentLayout.Children.Add(listLayout);
            rootLayout.Children.Add(contentLayout);

            var scroll = new ScrollView { Content = rootLayout };
            var container = new CustomPageContainer();
            container.Children.Add(scroll);

            favoritesLoader.parentValues[6] = scroll;
            favoritesLoader.parentValues[7] = container;
            watchedsLoader.parentValues[6] = scroll;
            watchedsLoader.parentValues[7] = container;
            watchingsLoader.parentValues[6] = scroll;
            watchingsLoader.parentValues[7] = container;

            frame.Content = container;
            Content = frame;
        }

        /// <summary>
        /// Closes this popup through the app's popup navigation.
        /// </summary>
        private void Back_ClickTapped(object Data) => NavigationManager.PopupNavigateBack(this);

        /// <summary>
        /// Builds the row layout for each of the three lists; each row carries its entry's
        /// identifiers so the tap handler can tell which entry was chosen.
        /// </summary>
        private sealed class ItemTemplate
        {
            /// <summary>
            /// The popup the rows belong to.
            /// </summary>
            internal ProfilePopup root;
            /// <summary>
            /// Ancestors in fixed slots: template, list layout, section, listLayout, contentLayout,
            /// rootLayout, scroll, container, frame and popup.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Called by the DataTemplate once per item. It returns a new row each time, so rows
            /// share no controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var dataLayout = new CustomDataLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    Margin = new Thickness(5d, 0d, 5d, 0d)
                };
                // These bindings read LayoutCombine properties. ReadMoreCommand uses only Data,
                // which holds MainId.
                dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
                dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
                dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");

                var tapGesture = new TapGestureRecognizer();
                // Resolves the command from the nearest ProfilePopup ancestor once, when the row
                // joins the popup's tree.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ReadMoreCommand", BindingMode.OneTime,
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ProfilePopup))));
                // Passes the row itself so the command can read its Data and play its tap
                // animation.
                tapGesture.CommandParameter = dataLayout;
                dataLayout.GestureRecognizers.Add(tapGesture);

                var image = new CachedImage();
                image.SetDynamicResource(VisualElement.StyleProperty, "CacheImage");
                image.SetBinding(CachedImage.SourceProperty, "Image");
                image.Aspect = Aspect.AspectFit;
                image.HeightRequest = 50d;
                image.WidthRequest = 50d;
                // Corner sizes of 60 on a 50 by 50 image round every corner fully.
                image.Transformations.Add(new CornersTransformation
                {
                    TopLeftCornerSize = 60d,
                    TopRightCornerSize = 60d,
                    BottomLeftCornerSize = 60d,
                    BottomRightCornerSize = 60d,
                    CornersTransformType = CornerTransformType.AllRounded
                });
                dataLayout.Children.Add(image);

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleLabel.FontSize = 14d;
                // Long titles are cut at the end so each row keeps a single line.
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                titleLabel.Margin = new Thickness(5d, 0d, 5d, 0d);
                titleLabel.HorizontalTextAlignment = TextAlignment.Center;
                titleLabel.VerticalTextAlignment = TextAlignment.Center;
                dataLayout.Children.Add(titleLabel);

                return dataLayout;
            }
        }
    }
}
