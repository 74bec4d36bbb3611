using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
            // The view model starts the app (storage, preferences, catalogue) from its constructor.
            BindingContext = new LoadingPageViewModel();
        }
    }
}
