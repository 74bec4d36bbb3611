/*
 * Lets the user pick a dark or light theme, highlights the active one and keeps the popup up until
 * they confirm. The constructor disables back navigation. Each theme button applies its theme at
 * once and refreshes the highlight. Apply re-enables back navigation, stores IsFirstOpen as
 * "False" and closes the popup.
 */
using Brarito.Shared;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstOpenPopup : Brarito.Custom.Views.CustomPopup
    {
        private bool IsPopupDisposed { get; set; }

        public FirstOpenPopup()
        {
            InitializeComponent();

            NavigationManager.IsDisabledNavigationBack = true;

            // Highlights whichever theme is already current before any tap.
            UpdateIcons();
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        void Dark_ClickTapped(object Data)
        {
            ThemeManager.SetTheme(OSAppTheme.Dark);

            UpdateIcons();
        }

        void Light_ClickTapped(object Data)
        {
            ThemeManager.SetTheme(OSAppTheme.Light);

            UpdateIcons();
        }

        void Apply_ClickTapped(object Data)
        {
            IsPopupDisposed = true;

            // Restored before popping, so back navigation works again once the popup is gone.
            NavigationManager.IsDisabledNavigationBack = false;
            PreferenceManager.SetPreference("IsFirstOpen", bool.FalseString);
            NavigationManager.PopupNavigateBack(this);
        }

        void UpdateIcons()
        {
            // The current theme's button gets its tertiary transparent color and the other is
            // cleared, so only one stays highlighted.
            if (ThemeManager.CurrentTheme == OSAppTheme.Light)
            {
                light.BackgroundColor = ThemeManager.GetResource<Color>(ThemeManager.CurrentTheme == OSAppTheme.Light ? "LightTertiaryMediumTransparent" : "DarkTertiaryMediumTransparent", ThemeManager.ResourceType.Colors);
                dark.BackgroundColor = Color.Transparent;
            }
            else
            {
                dark.BackgroundColor = ThemeManager.GetResource<Color>(ThemeManager.CurrentTheme == OSAppTheme.Light ? "LightTertiaryMediumTransparent" : "DarkTertiaryMediumTransparent", ThemeManager.ResourceType.Colors);
                light.BackgroundColor = Color.Transparent;
            }
        }
    }
}
