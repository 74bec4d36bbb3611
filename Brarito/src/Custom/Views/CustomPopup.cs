/*
 * An Rg.Plugins PopupPage with no added members, a popup type of its own.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomPopup : PopupPage
    {
    }
}
