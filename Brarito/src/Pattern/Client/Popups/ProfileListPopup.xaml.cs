/*
 * Shows a titled list of entries over a background image, sorted by title, in a popup capped at
 * 525 units high. Tapping an entry plays its animation, looks up an anime in the current client by
 * the entry's data, and opens a detail popup for it. The back action closes this popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brarito.Custom.Views;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileListPopup : CustomPopup
    {
        private bool isSized;

        public ICommand ReadMoreCommand { get; }

        public ProfileListPopup(string listName,string backgroundImage, List<LayoutCombine> list)
        {
            InitializeComponent();

            title.Text = listName;
            background.Source = backgroundImage;
            // The command's can-execute check reads IsBusy, which is set before the animation and
            // lookup and cleared after.
            ReadMoreCommand = new Command(async (sender) =>
            {
                IsBusy = true;
                var view = sender as Custom.Controls.CustomDataLayout;

                await ExtensionManager.PlayAnimation(view);
                // The tapped view's Data, as an integer, is the lookup key; if no anime is found,
                // nothing opens.
                var anime = DatabaseManager.CurrentClient.GetAnime(view.Data.ToInt());
                if (!anime.IsNull())
                {
                    NavigationManager.PopupNavigate(new AnimeDetailPopup(anime.Title, anime.Description, anime.Image, anime.Categories));
                }
                
                IsBusy = false;
            }, sender => !IsBusy);
            
            BindableLayout.SetItemsSource(listLayout, list.OrderBy(t=>t.Title).ToList());
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // isSized applies the 525 cap only once, the first time the content grows past it.
            if (Content.Height > 525 && !isSized)
            {
                isSized = true;
                Content.HeightRequest = 525;
            }
        }

        void Back_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
