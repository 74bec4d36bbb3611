/*
 * Binds ListsPageViewModel to the page, passes Shell's query to it and forwards the page's
 * appearing and disappearing to it.
 */
using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Query), nameof(Query))]
    public partial class ListsPage : ContentPage
    {
        /// <summary>
        /// One instance serves the page's whole life, so the query and the lifecycle calls all
        /// reach the same view model.
        /// </summary>
        private readonly ListsPageViewModel viewModel = new ListsPageViewModel();

        /// <summary>
        /// Shell applies the query to the page; the view model loads the list it names.
        /// </summary>
        public string Query { set => viewModel.Query = value; }

        public ListsPage()
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.OnDisappearing();
        }
    }
}
