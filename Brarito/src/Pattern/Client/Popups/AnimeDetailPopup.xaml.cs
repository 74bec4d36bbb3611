/*
 * Shows one anime's title, description, image and categories in a popup. The content height is
 * capped at 410 in portrait once the content is taller, and the Done handler closes the popup.
 */
using Rg.Plugins.Popup.Services;
using Brarito.Custom.Views;
using Brarito.Shared;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.Popups
{
    public partial class AnimeDetailPopup : CustomPopup
    {
        /// <summary>
        /// Last seen portrait flag as text. It starts null, so the first size allocation always
        /// applies the height rule.
        /// </summary>
        string orientation;

        public AnimeDetailPopup(string title, string description, string image, string categories)
        {
            InitializeComponent();
            this.title.Text = title;
            this.description.Text = description;
            this.image.Source = image;
            this.categories.Text = categories;

            // A 60-character title gets 15, a 20-character one gets 20.
            this.title.FontSize = (title.Length > 50) ? 15 : 20;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var isPortrait = NativeManager.IsPortrait;
            if (orientation != isPortrait.ToString())
            {
                orientation = isPortrait.ToString();
                // A value of -1 clears the request and restores automatic height.
                Content.HeightRequest = (NativeManager.IsPortrait && Content.Height > 410) ? 410 : -1;
            }
        }

        void Done_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
