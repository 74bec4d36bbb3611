/*
 * Registers the page and binds it to a shared view model held by a static manager, then marks
 * initialization done. Each appearance notifies the view model; only the first also loads the
 * theme and may show a first-open popup. A collection handler passes one tagged collection to the
 * view model.
 */
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            // The page registers itself in the static manager so other code can reach it through
            // that manager.
            PagePropertyManager.MainPage = this;
            InitializeManager.IsInitialized = true;
            BindingContext = PagePropertyManager.MainPageViewModel;

        }

        bool IsThemeLoaded { get; set; }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PagePropertyManager.MainPageViewModel.OnAppearing();

            // The flag limits theme loading and the first-open check to once per page instance,
            // though the view model is told on every appearance.
            if (IsThemeLoaded)
                return;
            else
            {
                IsThemeLoaded = true;
                ThemeManager.LoadTheme(false);
            }


            if (ExtensionManager.ToBool(PreferenceManager.GetPreference("IsFirstOpen")))
            {
                NavigationManager.PopupNavigate(new FirstOpenPopup());
            }

        }

        private void CollectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CollectionView collection = sender as CollectionView;
            // Only the collection with this ClassId is stored on the view model; property changes
            // from other collections are ignored.
            if (collection.ClassId == "Son izlediklerim")
                PagePropertyManager.MainPageViewModel.LastWatchedCollection = collection;
        }
    }
}
