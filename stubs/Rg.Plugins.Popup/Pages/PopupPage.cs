// Stand-in for Rg.Plugins.Popup's PopupPage: a page that PopupNavigation shows above the current page.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // The platform's back key, read as the popups of the app read it: true closes the page,
        // false keeps it open.
        protected override bool OnBackButtonPressed() => true;

        // A touch outside the popup's content: true closes the page.
        protected virtual bool OnBackgroundClicked() => true;
    }
}
