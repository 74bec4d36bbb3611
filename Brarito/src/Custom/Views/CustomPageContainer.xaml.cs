/*
 * A StackLayout with no behaviour of its own; its content comes from XAML loaded by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPageContainer : StackLayout
    {
        public CustomPageContainer()
        {
            InitializeComponent();
        }
    }
}
