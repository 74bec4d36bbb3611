/*
 * Code-behind for the colour resource dictionary; InitializeComponent loads the entries declared
 * in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
