/*
 * Shows a popup with a title, a message and an apply button, plus a cancel button when it asks a
 * question. Apply, cancel, back button, background tap and Dispose all reach DialogClosing, which
 * raises DialogClosed with whether apply was chosen. DialogClosing also re-enables the back
 * navigation that the constructor may have disabled.
 */
using Brarito.Custom.Views;
using Brarito.Shared;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePopup : CustomPopup
    {
        public MessagePopup(string title, string content, bool isQuestion = false, bool backgroundEnabled = true, bool backButtonEnabled = true, string applyText = "Tamam", string applyIcon = "img_done", string cancelText = "Geç", string cancelIcon = "img_cancel")
        {
            InitializeComponent();
            this.title.Text = title;
            this.content.Text = content;
            this.backgroundEnabled = backgroundEnabled;
            this.backButtonEnabled = backButtonEnabled;
            apply.Text = applyText;
            apply.Icon = applyIcon;
            cancel.Text = cancelText;
            cancel.Icon = cancelIcon;
            if (isQuestion)
                cancel.IsVisible = true;
            // While the popup is open, back navigation through NavigationManager is blocked
            // whenever the back button is disabled.
            NavigationManager.IsDisabledNavigationBack = !backButtonEnabled;
        }

        public delegate void DialogClosedDelegate(bool isApply);

        public event DialogClosedDelegate DialogClosed;

        bool backButtonEnabled;
        bool backgroundEnabled;
        bool resized;

        /// <summary>
        /// Because of new, this replaces the base Dispose only when called through a MessagePopup
        /// reference, and it reports the dialog as not applied.
        /// </summary>
        public new void Dispose() => DialogClosing(false);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The flag applies the cap only on the first size allocation, so later layouts can't
            // change it; a content height of 450 becomes 300, while 200 gives -1 and keeps the
            // natural height.
            if (!resized)
            {
                resized = true;
                Content.HeightRequest = Content.Height > 300 ? 300 : -1;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When disabled, false is returned and DialogClosed is not raised.
            if (backButtonEnabled)
            {
                DialogClosing(false);
                return base.OnBackButtonPressed();
            }
            else
                return false;
        }

        protected override bool OnBackgroundClicked()
        {
            if (backgroundEnabled)
            {
                DialogClosing(false);
                return base.OnBackgroundClicked();
            }
            else
                return false;
        }

        void Cancel_ClickTapped(object Data)
        {
            // IsBusy stops a second tap from navigating back and raising DialogClosed again.
            if (IsBusy)
                return;

            IsBusy = true;
            NavigationManager.PopupNavigateBack(this);
            DialogClosing(false);
        }

        void Done_ClickTapped(object Data)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            NavigationManager.PopupNavigateBack(this);
            DialogClosing(true);
        }

        void DialogClosing(bool isApply)
        {
            if (DialogClosed != null)
                DialogClosed?.Invoke(isApply);
            NavigationManager.IsDisabledNavigationBack = false;
        }
    }
}
