/*
 * Code-behind for a compiled XAML page that builds its controls, then binds them to a new view
 * model.
 */
using Brarito.Pattern.Client.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlowPage : ContentPage
    {
        public FlowPage()
        {
            InitializeComponent();

            // Each page instance creates its own view model rather than receiving one.
            BindingContext = new FlowPageViewModel();
        }
    }
}
