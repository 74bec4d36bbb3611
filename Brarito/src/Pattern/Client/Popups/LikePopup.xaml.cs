/*
 * Shows a popup of seven reaction buttons that scale in when it appears. Tapping one reads a
 * number from its ClassId, animates it, raises LikeChanged with that number and closes the popup.
 */
using System;
using System.Threading.Tasks;
using Brarito.Custom.Views;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikePopup : CustomPopup
    {
        public delegate void LikeChangedDelegate(int likeType);
        public event LikeChangedDelegate LikeChanged;

        public LikePopup()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // All scales start together, but durations grow by 50 ms per button, so they finish in
            // turn from like (250 ms) to hate (550 ms).
            await Task.WhenAll(
                likeButton.ScaleTo(1, 250),
                loveButton.ScaleTo(1, 300),
                hugButton.ScaleTo(1, 350),
                smileButton.ScaleTo(1, 400),
                shockedButton.ScaleTo(1, 450),
                cryButton.ScaleTo(1, 500),
                hateButton.ScaleTo(1, 550));
        }


        async void Like_Tapped(object sender, EventArgs e)
        {
            // IsBusy stops a second tap while the animation and closing run.
            if (IsBusy) return;
            IsBusy = true;

            var control = sender as View;
            // The reaction number comes from the tapped view's ClassId.
            int likeType = control.ClassId.ToInt();

            await control.PlayLowerAnimation();

            if (LikeChanged != null)
                LikeChanged?.Invoke(likeType);

            NavigationManager.PopupNavigateBack(this);
        }
    }
}
