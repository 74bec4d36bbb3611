/*
 * Lists the speeds from VideoSpeedList.CurrentSpeeds, scrolled to the active player's current
 * speed, and applies a tapped one to PagePropertyManager.ActivePlayer, then closes. IsBusy blocks
 * a second pick while the popup closes.
 */
using Brarito.Custom.Views;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoSettingsPopup : CustomPopup
    {
        public VideoSettingsPopup()
		{
			InitializeComponent();
            collection.ItemsSource = VideoSpeedList.CurrentSpeeds;
            collection.ScrollTo(VideoSpeedList.CurrentSpeeds.Find(t => t.SpeedValue == PagePropertyManager.ActivePlayer.Speed), ScrollToPosition.Center, false);
        }

        private void Speed_Changed(object sender, SelectedItemChangedEventArgs args)
        {
            // Clearing the selection lets the same speed be picked again; it re-raises this event
            // with a null item, which the check below drops.
            collection.SelectedItem = null;
            VideoSpeed speed = args.SelectedItem as VideoSpeed;
            if (IsBusy || speed == null)
                return;
            IsBusy = true;
            // Below API level 23 a notice is shown instead, and the speed stays unchanged.
            if (SharedManager.OSVersion < 23)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Sürüm hatası", "Video oynatma hızı, Android 5.0 ve 5.1 gibi eski sürümlerde desteklenmiyor.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                NavigationManager.PopupNavigateBack(this);
                return;
            }
            PagePropertyManager.ActivePlayer.SpeedTo(speed.SpeedValue);
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
