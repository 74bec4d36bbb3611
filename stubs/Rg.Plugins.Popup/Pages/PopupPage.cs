// Stand-in for Rg.Plugins.Popup's PopupPage: a page that PopupNavigation shows above the current page.
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        // The platform's back key, read as the popups of the app read it: true closes the page,
        // false keeps it open.
        protected override bool OnBackButtonPressed() => true;

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        // A touch outside the popup's content.
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked() && CloseWhenBackgroundIsClicked)
                PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
