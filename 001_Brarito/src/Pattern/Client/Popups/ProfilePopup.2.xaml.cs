using System;
using Brarito.Custom.Controls;
using Brarito.Custom.Models;
using Brarito.Custom.Views;
using Brarito.membership.api;
using Brarito.Pattern.Client.Pages;
using Brarito.providers;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.InAppBilling;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePopup : CustomPopup
    {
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

        public ProfilePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pops the modal page first, then this popup, so both close together when the popup was
        /// opened above a modal page.
        /// </summary>
        private void Back_ClickTapped(CustomIconButton sender, EventArgs e)
        {
            Navigation.PopModalAsync();
            Navigation.PopPopupAsync();
        }

        /// <summary>
        /// Throws when the key is missing from the application resources.
        /// </summary>
        private static Style GetStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the whole view in code, so the XAML file adds nothing. Each list's template
        /// loader receives the popup's ancestor chain, and the scroll view and container are filled
        /// in at slots 6 and 7 once they exist.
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
            var favoritesLoader = new ih { root = this };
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
            var watchedsLoader = new ii { root = this };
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
            var watchingsLoader = new ij { root = this };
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
    }

}
