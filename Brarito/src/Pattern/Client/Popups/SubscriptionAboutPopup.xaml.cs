/*
 * Popup whose XAML is compiled at build time; it answers background taps with false and closes
 * itself through NavigationManager when its tap handler runs.
 */
using Brarito.Custom.Views;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionAboutPopup : CustomPopup
    {
        public SubscriptionAboutPopup()
        {
            // Loads the compiled XAML layout.
            InitializeComponent();
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

        private void Apply_ClickTapped(object Data)
        {
            // The Data argument is ignored.
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
