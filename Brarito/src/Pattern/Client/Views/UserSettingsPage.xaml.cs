/*
 * Builds the settings page from its compiled XAML and binds it to its own view model.
 */
using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingsPage : ContentPage
    {
        public UserSettingsPage()
        {
            InitializeComponent();
            // Each new page gets a fresh view model, which the page's XAML bindings inherit.
            BindingContext = new UserSettingsPageViewModel();
        }
    }
}
