/*
 * Builds the profile screen entirely in code and binds it to a ProfilePageViewModel created for
 * this page. A blurred background header sits under a toolbar, the avatar and name details, and
 * three lists: favorites, watched and planned. Each list inflates one row per item through its own
 * ContentItemTemplate loader. The loader's parentValues chain lets each row find the "CacheImage"
 * style by searching nearer ancestors first and application resources last. Row taps and "show
 * all" taps pass their own layout as the command parameter to view-model commands.
 */
using System.Collections.Generic;
using Brarito.Custom.Controls;
using Brarito.Custom.Views;
using Brarito.Pattern.Client.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
	{
		/// <summary>
		/// Created in the constructor and also used as the BindingContext, so the page's bindings
		/// and OnAppearing reach the same instance.
		/// </summary>
		private ProfilePageViewModel viewModel;
		/// <summary>
		/// Kept as fields; each one is also handed to its tap command as the parameter.
		/// </summary>
		private StackLayout favoritesAllLayout;
		private StackLayout watchedsAllLayout;
		private StackLayout watchingsAllLayout;

        public ProfilePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            Visual = VisualMarker.Material;
            // Runs after InitializeComponent, so every binding set while building the tree
            // resolves against the view model at this point. The view model gets a reference back
            // to this page.
            BindingContext = viewModel = new ProfilePageViewModel(this);
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Forwards the appearing event after the base class has run.
			viewModel.OnAppearing();
		}

		/// <summary>
		/// Assembles the tree bottom-up and assigns Content last. The 400-high header comes first
		/// in rootLayout. contentLayout's top margin of -405 pulls it back up over the header, so
		/// the toolbar and profile draw on top of the blurred image. Each section's loader gets its
		/// parentValues array before SetItemTemplate, so rows inflated later can already search for
		/// styles.
		/// </summary>
		private void InitializeComponent()
		{
			var pageContainer = new CustomPageContainer { Padding = new Thickness(0d) };
			var scrollView = new ScrollView();
			var rootLayout = new StackLayout();
			var contentLayout = new StackLayout
			{
				Margin = new Thickness(10d, -405d, 10d, 15d),
				Spacing = 5d,
				HorizontalOptions = LayoutOptions.Fill
			};
			var sectionsLayout = new StackLayout { Spacing = 15d };

			// Header background
			var header = new Grid { HeightRequest = 400d };

			var backgroundImage = new CachedImage
			{
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};
			backgroundImage.SetBinding(CachedImage.SourceProperty, "Background");
			backgroundImage.Transformations.Add(new BlurredTransformation { Radius = 5d });
			header.Children.Add(backgroundImage);

			var leftFade = new LinearGradientBrush { EndPoint = new Point(1, 0) };
			leftFade.GradientStops.Add(new GradientStop { Color = new Color(0d, 0d, 0d, 0d), Offset = 0.1f });
			leftFade.GradientStops.Add(CreateThemeStop("#b0ffffff", "#e014131d", 1f));
			header.Children.Add(new BoxView { Background = leftFade });

			var rightFade = new LinearGradientBrush { EndPoint = new Point(1, 0) };
			rightFade.GradientStops.Add(CreateThemeStop("#b0ffffff", "#e014131d", 0.1f));
			rightFade.GradientStops.Add(new GradientStop { Color = new Color(0d, 0d, 0d, 0d), Offset = 1f });
			header.Children.Add(new BoxView { Background = rightFade });

			var bottomFade = new LinearGradientBrush { EndPoint = new Point(0, 1) };
			bottomFade.GradientStops.Add(CreateThemeStop("#10ffffff", "#1014131d", 0.1f));
			bottomFade.GradientStops.Add(CreateThemeStop("#ffffffff", "#ff14131d", 1f));
			header.Children.Add(new BoxView { Background = bottomFade });

			rootLayout.Children.Add(header);

			// Toolbar
			var toolbar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(5d)
			};

			var backButton = new CustomIconButton();
			backButton.SetValue(CustomIconButton.IconProperty, "img_back");
			backButton.SetBinding(CustomIconButton.ClickCommandProperty, "BackCommand");
			toolbar.Children.Add(backButton);

			var actionsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 1d,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};

			var logoutButton = new CustomIconButton { Rotation = -180d };
			logoutButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d, 0d, 0d, 2d));
			logoutButton.SetValue(CustomIconButton.IconProperty, "img_logout");
			logoutButton.SetValue(CustomIconButton.IconSizeProperty, 48d);
			logoutButton.SetBinding(CustomIconButton.ClickCommandProperty, "LogoutCommand");
			actionsLayout.Children.Add(logoutButton);

			var settingsButton = new CustomIconButton();
			settingsButton.SetValue(CustomIconButton.IconProperty, "img_settings");
			settingsButton.SetBinding(CustomIconButton.ClickCommandProperty, "SettingsCommand");
			actionsLayout.Children.Add(settingsButton);

			toolbar.Children.Add(actionsLayout);
			contentLayout.Children.Add(toolbar);

			// Profile info
			var profileLayout = new StackLayout
			{
				Spacing = 0d,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0d, -5d, 0d, 10d)
			};

			var profileImage = new CustomProfileImage();
			profileImage.SetBinding(CustomProfileImage.AvatarProperty, "Avatar");
			profileImage.SetBinding(CustomProfileImage.BorderProperty, "Border");
			profileLayout.Children.Add(profileImage);

			var nicknameLabel = new Label
			{
				FontSize = 18d,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			nicknameLabel.SetBinding(Label.TextProperty, "Nickname");
			profileLayout.Children.Add(nicknameLabel);

			var titleLabel = new Label
			{
				Style = GetStyle("SecondaryLabel"),
				FontSize = 15d,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			titleLabel.SetBinding(Label.TextProperty, "Title");
			titleLabel.Triggers.Add(CreateHiddenWhenEmptyTrigger("Title"));
			profileLayout.Children.Add(titleLabel);

			var aboutLabel = new Label
			{
				Style = GetStyle("SecondaryLabel"),
				FontSize = 14d,
				Margin = new Thickness(0d, 15d, 0d, 0d),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			aboutLabel.SetBinding(Label.TextProperty, "About");
			aboutLabel.Triggers.Add(CreateHiddenWhenEmptyTrigger("About"));
			profileLayout.Children.Add(aboutLabel);

			contentLayout.Children.Add(profileLayout);

			// Favorites
			var favoritesSection = new StackLayout();
			favoritesSection.Children.Add(new CustomSeparator { HeightRequest = 1d });

			var favoritesHeader = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5d,
				Margin = new Thickness(0d, 0d, 0d, 5d)
			};
			favoritesHeader.Children.Add(new CustomIcon { Source = "img_favorite", HeightRequest = 23d });
			favoritesHeader.Children.Add(new Label
			{
				Style = GetStyle("TitleLabel"),
				Text = "Favori animeleri",
				FontSize = 14d,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			});
			favoritesSection.Children.Add(favoritesHeader);

			var favoritesEmptyLabel = new Label
			{
				Text = "Henüz herhangi bir favori anime yok.",
				FontAttributes = FontAttributes.Italic
			};
			favoritesEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyFavorite");
			favoritesSection.Children.Add(favoritesEmptyLabel);

			var favoritesList = new StackLayout { Margin = new Thickness(5d, 0d, 5d, 3d) };
			favoritesList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Favorites", BindingMode.OneWay));
			var favoritesTemplateLoader = new ContentItemTemplate { root = this };
			var favoritesTemplate = new DataTemplate(favoritesTemplateLoader.LoadDataTemplate);
			favoritesTemplateLoader.parentValues = new object[]
			{
				favoritesTemplate, favoritesList, favoritesSection, sectionsLayout, contentLayout, rootLayout, scrollView, pageContainer, this
			};
			BindableLayout.SetItemTemplate(favoritesList, favoritesTemplate);
			favoritesSection.Children.Add(favoritesList);

			favoritesAllLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 3d
			};
			favoritesAllLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowFavoriteAll");
			var favoritesTap = new TapGestureRecognizer { CommandParameter = favoritesAllLayout };
			favoritesTap.SetBinding(TapGestureRecognizer.CommandProperty, "FavoritesCommand");
			favoritesAllLayout.GestureRecognizers.Add(favoritesTap);
			favoritesAllLayout.Children.Add(CreateShowAllLabel());
			favoritesAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28d });
			favoritesSection.Children.Add(favoritesAllLayout);

			sectionsLayout.Children.Add(favoritesSection);

			// Watched
			var watchedsSection = new StackLayout();
			watchedsSection.Children.Add(new CustomSeparator { HeightRequest = 1d });

			var watchedsHeader = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5d,
				Margin = new Thickness(0d, 0d, 0d, 5d)
			};
			watchedsHeader.Children.Add(new CustomIcon { Source = "img_watched", HeightRequest = 23d });
			watchedsHeader.Children.Add(new Label
			{
				Style = GetStyle("TitleLabel"),
				Text = "İzlediği animeler",
				FontSize = 14d,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			});
			watchedsSection.Children.Add(watchedsHeader);

			var watchedsEmptyLabel = new Label
			{
				Text = "Henüz herhangi bir izlenen anime yok.",
				FontAttributes = FontAttributes.Italic
			};
			watchedsEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyWatched");
			watchedsSection.Children.Add(watchedsEmptyLabel);

			var watchedsList = new StackLayout { Margin = new Thickness(5d, 0d, 5d, 3d) };
			watchedsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Watcheds", BindingMode.OneWay));
			var watchedsTemplateLoader = new ContentItemTemplate { root = this };
			var watchedsTemplate = new DataTemplate(watchedsTemplateLoader.LoadDataTemplate);
			watchedsTemplateLoader.parentValues = new object[]
			{
				watchedsTemplate, watchedsList, watchedsSection, sectionsLayout, contentLayout, rootLayout, scrollView, pageContainer, this
			};
			BindableLayout.SetItemTemplate(watchedsList, watchedsTemplate);
			watchedsSection.Children.Add(watchedsList);

			watchedsAllLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 3d
			};
			watchedsAllLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowWatchedAll");
			var watchedsTap = new TapGestureRecognizer { CommandParameter = watchedsAllLayout };
			watchedsTap.SetBinding(TapGestureRecognizer.CommandProperty, "WatchedsCommand");
			watchedsAllLayout.GestureRecognizers.Add(watchedsTap);
			watchedsAllLayout.Children.Add(CreateShowAllLabel());
			watchedsAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28d });
			watchedsSection.Children.Add(watchedsAllLayout);

			sectionsLayout.Children.Add(watchedsSection);

			// Watching
			var watchingsSection = new StackLayout();
			watchingsSection.Children.Add(new CustomSeparator { HeightRequest = 1d });

			var watchingsHeader = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 5d,
				Margin = new Thickness(0d, 0d, 0d, 5d)
			};
			watchingsHeader.Children.Add(new CustomIcon { Source = "img_watching", HeightRequest = 23d });
			watchingsHeader.Children.Add(new Label
			{
				Style = GetStyle("TitleLabel"),
				Text = "İzlemeyi düşünüyor",
				FontSize = 14d,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			});
			watchingsSection.Children.Add(watchingsHeader);

			var watchingsEmptyLabel = new Label
			{
				Text = "Henüz herhangi bir izlenecek anime yok.",
				FontAttributes = FontAttributes.Italic
			};
			watchingsEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsEmptyWatching");
			watchingsSection.Children.Add(watchingsEmptyLabel);

			var watchingsList = new StackLayout { Margin = new Thickness(5d, 0d, 5d, 3d) };
			watchingsList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Watchings", BindingMode.OneWay));
			var watchingsTemplateLoader = new ContentItemTemplate { root = this };
			var watchingsTemplate = new DataTemplate(watchingsTemplateLoader.LoadDataTemplate);
			watchingsTemplateLoader.parentValues = new object[]
			{
				watchingsTemplate, watchingsList, watchingsSection, sectionsLayout, contentLayout, rootLayout, scrollView, pageContainer, this
			};
			BindableLayout.SetItemTemplate(watchingsList, watchingsTemplate);
			watchingsSection.Children.Add(watchingsList);

			watchingsAllLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 3d
			};
			watchingsAllLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowWatchingAll");
			var watchingsTap = new TapGestureRecognizer { CommandParameter = watchingsAllLayout };
			watchingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "WatchingsCommand");
			watchingsAllLayout.GestureRecognizers.Add(watchingsTap);
			watchingsAllLayout.Children.Add(CreateShowAllLabel());
			watchingsAllLayout.Children.Add(new CustomIcon { Source = "img_down", HeightRequest = 28d });
			watchingsSection.Children.Add(watchingsAllLayout);

			sectionsLayout.Children.Add(watchingsSection);

			contentLayout.Children.Add(sectionsLayout);
			rootLayout.Children.Add(contentLayout);
			scrollView.Content = rootLayout;
			pageContainer.Children.Add(scrollView);
			Content = pageContainer;
		}

		/// <summary>
		/// Reads straight from application resources; a key that is not there makes the indexer
		/// throw instead of returning null.
		/// </summary>
		private static Style GetStyle(string key)
		{
			return (Style)Application.Current.Resources[key];
		}

        /// <summary>
        /// Builds the same row as ContentItemTemplate.LoadDataTemplate, but as a lambda-based
        /// template.
        /// </summary>
        private DataTemplate CreateContentTemplate()
        {
            return new DataTemplate(() =>
            {
                var dataLayout = new CustomDataLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
                dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
                dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");

                var tapGesture = new TapGestureRecognizer { CommandParameter = dataLayout };
                // The row's BindingContext is the list item, so the command is found on the
                // nearest ancestor whose BindingContext is a ProfilePageViewModel. OneTime reads
                // it once.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ContentCommand", BindingMode.OneTime,
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfilePageViewModel))));
                dataLayout.GestureRecognizers.Add(tapGesture);

                // Tries the page's own resources first, then the application's.
                var image = new CachedImage
                {
                    Style = (Style)(Resources.TryGetValue("CacheImage", out var style)
                        ? style
                        : Application.Current.Resources["CacheImage"]),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50,
                    WidthRequest = 50
                };
                image.SetBinding(CachedImage.SourceProperty, "Image");
                image.Transformations.Add(new CornersTransformation
                {
                    TopLeftCornerSize = 60,
                    TopRightCornerSize = 60,
                    BottomLeftCornerSize = 60,
                    BottomRightCornerSize = 60,
                    CornersTransformType = CornerTransformType.AllRounded
                });
                dataLayout.Children.Add(image);

                var titleLabel = new Label
                {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                dataLayout.Children.Add(titleLabel);

                return dataLayout;
            });
        }

        /// <summary>
        /// Builds the same row again with explicit Binding objects; the style comes only from
        /// application resources through GetStyle.
        /// </summary>
        private object LoadDataTemplate()
        {
            var dataLayout = new CustomDataLayout
            {
                Orientation = StackOrientation.Horizontal,
            };

            dataLayout.SetBinding(CustomDataLayout.DataProperty, new Binding {Path = "MainId"});
            dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, new Binding {Path = "EpisodeId"});
            dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, new Binding {Path = "SubTitle"});


            dataLayout.Spacing = 5;
            dataLayout.Margin = new Thickness(5, 0, 5, 0);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
            {
                Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfilePageViewModel)),
                Path = "ContentCommand", Mode = BindingMode.OneTime,
            });
            // The layout itself is the parameter, so the command receives the MainId, EpisodeId
            // and SubTitle values bound onto it.
            tapGestureRecognizer.CommandParameter = dataLayout;
            dataLayout.GestureRecognizers.Add(tapGestureRecognizer);

            var image = new FFImageLoading.Forms.CachedImage
            {
                Style = GetStyle("CacheImage"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 50,
                WidthRequest = 50,
            };
            image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
            {
                Path = "Image",
            });
            image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation
            {
                TopLeftCornerSize = 60, TopRightCornerSize = 60, BottomLeftCornerSize = 60, BottomRightCornerSize = 60,
                CornersTransformType = FFImageLoading.Transformations.CornerTransformType.AllRounded
            });
            dataLayout.Children.Add(image);
            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, new Binding {Path = "Title",});
            titleLabel.FontSize = 14;
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            titleLabel.Margin = new Thickness(5, 0, 5, 0);
            titleLabel.HorizontalTextAlignment = TextAlignment.Center;
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            dataLayout.Children.Add(titleLabel);
            return dataLayout;
        }

		/// <summary>
		/// Returns a stop whose colour follows the app theme: the light hex applies in light mode
		/// and the dark hex in dark mode. For example, the left fade ends at "#b0ffffff" in light
		/// mode and "#e014131d" in dark mode.
		/// </summary>
		private static GradientStop CreateThemeStop(string light, string dark, float offset)
		{
			var stop = new GradientStop { Offset = offset };
			stop.SetAppThemeColor(GradientStop.ColorProperty, Color.FromHex(light), Color.FromHex(dark));
			return stop;
		}

		/// <summary>
		/// Hides a label only when the bound value equals the empty string.
		/// </summary>
		private static DataTrigger CreateHiddenWhenEmptyTrigger(string path)
		{
			var trigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(path),
				Value = ""
			};
			trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			return trigger;
		}

		private static Label CreateShowAllLabel()
		{
			return new Label
			{
				Style = GetStyle("TitleLabel"),
				Text = "Tümünü gör",
				FontSize = 14d,
				Margin = new Thickness(5d, 0d, 0d, 0d),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
			};
		}

		private sealed partial class ContentItemTemplate
		{
			internal ProfilePage root;
			/// <summary>
			/// Ancestors from the row outward: template, list, section, sections layout, content,
			/// root, scroll view, container, page. FindStyle walks them in this order.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Called once for each item that the bindable layout inflates.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var dataLayout = new CustomDataLayout();
				// A fresh name scope per row, so registering "dataLayout" does not clash between
				// rows.
				var nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(dataLayout, nameScope);
				((INameScope)nameScope).RegisterName("dataLayout", dataLayout);
				if (dataLayout.StyleId == null)
				{
					dataLayout.StyleId = "dataLayout";
				}

				dataLayout.Orientation = StackOrientation.Horizontal;
				dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
				dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
				dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");
				dataLayout.Spacing = 5;
				dataLayout.Margin = new Thickness(5, 0, 5, 0);

				// No mode is given, and AncestorType is a non-element type, so the source searches
				// ancestor binding contexts for the view model.
				var ancestorSource = ((IMarkupExtension<RelativeBindingSource>)new RelativeSourceExtension
				{
					AncestorType = typeof(ProfilePageViewModel)
				}).ProvideValue(null);

				var tapGesture = new TapGestureRecognizer();
				// Binds the row's tap to the view model's ContentCommand, read once from the
				// ancestor found above.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ContentCommand", BindingMode.OneTime, source: ancestorSource));
				tapGesture.CommandParameter = dataLayout;
				dataLayout.GestureRecognizers.Add(tapGesture);

				var image = new CachedImage
				{
					Style = FindStyle("CacheImage"),
				};
				image.SetBinding(CachedImage.SourceProperty, "Image");
				image.Aspect = Aspect.AspectFit;
				image.HeightRequest = 50;
				image.WidthRequest = 50;
				image.Transformations.Add(new CornersTransformation
				{
					TopLeftCornerSize = 60,
					TopRightCornerSize = 60,
					BottomLeftCornerSize = 60,
					BottomRightCornerSize = 60,
					CornersTransformType = CornerTransformType.AllRounded,
				});
				dataLayout.Children.Add(image);

				var titleLabel = new Label();
				titleLabel.SetBinding(Label.TextProperty, "Title");
				titleLabel.FontSize = 14;
				titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
				titleLabel.Margin = new Thickness(5, 0, 5, 0);
				titleLabel.HorizontalTextAlignment = TextAlignment.Center;
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				dataLayout.Children.Add(titleLabel);

				return dataLayout;
			}

			/// <summary>
			/// Returns the first match: the DataTemplate entry is neither element nor dictionary
			/// and is skipped. The list is checked before the page, so a nearer ancestor wins on
			/// duplicate keys.
			/// </summary>
			private Style FindStyle(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						{
							return (Style)value;
						}
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
						{
							return (Style)dictionaryValue;
						}
					}
				}
				// Application resources are the last fallback; after them, a missing key throws
				// KeyNotFoundException naming that key.
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				{
					return (Style)appValue;
				}
				throw new KeyNotFoundException(key);
			}
		}
	}
}
