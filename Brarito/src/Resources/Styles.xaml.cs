/*
 * Code-behind for the style resource dictionary; InitializeComponent loads the entries declared in
 * its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            InitializeComponent();
        }
    }
}
