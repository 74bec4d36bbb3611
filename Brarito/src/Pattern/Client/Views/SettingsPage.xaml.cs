/*
 * Binds a new SettingsPageViewModel for each page instance; the XAML bindings read from it.
 */
using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = new SettingsPageViewModel();
        }
    }
}
