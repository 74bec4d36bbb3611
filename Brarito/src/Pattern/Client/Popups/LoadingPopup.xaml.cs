/*
 * Shows a popup whose logo pulses until Dispose is called. The constructor sets
 * NavigationManager.IsDisabledNavigationBack, and Dispose clears it and pops this popup.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Brarito.Custom.Views;
using Brarito.Shared;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : CustomPopup
    {
        private bool IsPopupDisposed
        {
            get;
            set;
        }

        public LoadingPopup()
        {
            InitializeComponent();

            NavigationManager.IsDisabledNavigationBack = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is checked only after each full cycle, so up to two seconds of animation
            // can still run after Dispose.
            while(!IsPopupDisposed)
            {
                await logo.ScaleTo(0.95, 1000, Easing.CubicIn);
                await logo.ScaleTo(1.1, 1000, Easing.CubicOut);
            }
        }

        public void Dispose()
        {
            DialogClosing();
        }

        protected override bool OnBackButtonPressed()      => false;
        protected override bool OnBackgroundClicked()      => false;

        void DialogClosing()
        {
            // Set before the popup is popped so the animation loop stops at its next check.
            IsPopupDisposed = true;
            NavigationManager.IsDisabledNavigationBack = false;
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
