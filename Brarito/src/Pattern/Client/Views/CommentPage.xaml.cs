/*
 * Page that builds its XAML-defined controls and binds them to a new comment view model of its
 * own.
 */
using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : ContentPage
    {
        public CommentPage()
        {
            this.InitializeComponent();

            // Each page instance gets its own view model, so state is not shared between pages.
            this.BindingContext = new CommentPageViewModel();
        }
    }
}
