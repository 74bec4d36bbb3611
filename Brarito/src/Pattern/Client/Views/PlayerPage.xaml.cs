/*
 * Runs a player page whose view model is a PlayerPageViewModel and which registers itself in
 * PagePropertyManager when built. While the page is current and its size changes, it calls
 * NativeManager to hide the native bar and passes true for device orientation. Leaving the page
 * reverses both calls, removes the back-button handler and saves the user's continue,
 * watched-episode and last-watched lists as JSON in the background.
 */
using Brarito.Pattern.Client.ViewModels;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerPage : ContentPage
    {
        /// <summary>
        /// Last size handled, starting at zero, so that layout passes with an unchanged size skip
        /// the native calls.
        /// </summary>
        private double lastWidth;
        private double lastHeight;

        public PlayerPage()
        {
            this.InitializeComponent();
            PagePropertyManager.PlayerPage = this;
            this.BindingContext = new PlayerPageViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing only when no handler is attached keeps repeated appearances from
            // stacking handlers.
            if (NavigationManager.IsBackButtonEventNull)
                NavigationManager.BackButtonClicked += BackButtonClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            NativeManager.SetNativeBarVisibility(true);
            NativeManager.SetNativeDeviceOrientation(false);

            if (!NavigationManager.IsBackButtonEventNull)
                NavigationManager.BackButtonClicked -= BackButtonClicked;

            // Runs on a thread-pool thread, so leaving the page does not wait for the save, and
            // the lists are read when that work runs.
            ThreadPool.QueueUserWorkItem(async (a) =>
            {
                var Continues = DatabaseManager.CurrentUser.GetContinueList();
                var WatchEpisodes = DatabaseManager.CurrentUser.GetWatchEpisodeList();
                var LastWatcheds = DatabaseManager.CurrentUser.GetLastWatchedList();
                await UpdateManager.UpdateUserdata(new System.Collections.Specialized.ListDictionary
                {
                    { "Continues", Continues.SerializeWithJson() },
                    { "WatchEpisodes", WatchEpisodes.SerializeWithJson() },
                    { "LastWatcheds", LastWatcheds.SerializeWithJson() },
                });
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Pages other than the current one ignore layout changes.
            if (NavigationManager.CurrentPage == this)
                if (lastWidth != width || lastHeight != height)
                {
                    lastWidth = width;
                    lastHeight = height;

                    NativeManager.SetNativeBarVisibility(false);
                    NativeManager.SetNativeDeviceOrientation(true);
                }
        }

        public void BackButtonClicked(object sender, EventArgs e)
        {
            // Back presses do nothing while any popup is open.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) return;

            var ViewModel = (PlayerPageViewModel)this.BindingContext;
            // An open comments panel absorbs the first back press, which only closes it.
            if (ViewModel.IsCommentsVisible)
            {
                ViewModel.IsCommentsVisible = false;
                return;
            }

            NavigationManager.IsDisabledNavigationBackOther = false;
        }
    }
}
