/*
 * Builds a side menu of eight fixed entries and sends each tap to a page. The constructor binds
 * the entry list to dataLayout; Item_Tapped reads the tapped row's ClassId, plays an animation,
 * closes the Shell flyout and then navigates by that id.
 */
using Brarito.Pattern.Client.ViewModels;
using Brarito.Shared;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.Views
{
    public partial class MenuPage : StackLayout
    {
        /// <summary>
        /// One menu row: the caption and the name of its image.
        /// </summary>
        public class MenuItem
        {
            public string Text { get; set; }
            public string Image { get; set; }

            public MenuItem()
            {

            }

            public MenuItem(string text, string image)
            {
                Text = text;
                Image = image;
            }
        }

        public MenuPage()
        {
            InitializeComponent();
            // The items are set once, from a plain List, so later changes to that list do not
            // refresh the layout.
            BindableLayout.SetItemsSource(dataLayout, new List<MenuItem> { 
                new MenuItem("Favoriler", "img_favorite"),
                new MenuItem("İzlenenler", "img_watched"),
                new MenuItem("İzlenecekler", "img_watching"),
                new MenuItem("İndirilenler", "img_download_done"),
                new MenuItem("Ayarlar", "img_settings"),
                new MenuItem("Abonelik","img_subscriptions"),
                new MenuItem("Yorum Akışı", "img_comment_baloon"),
                new MenuItem("Hakkında", "img_info") 
            });
        }

        async void Item_Tapped(object sender, System.EventArgs e)
        {
            // Get the tapped menu item's content.
            StackLayout itemContent = (sender as View).FindByName<StackLayout>("content");
            // The ClassId of the row's "content" layout picks the destination in the switch below.
            string menuId = itemContent.ClassId;

            // Do nice looking animation.
            await ExtensionManager.PlayUpperAnimation(itemContent);

            // Closing happens only after the animation has finished, because the animation call is
            // awaited.
            Shell.Current.FlyoutIsPresented = false;

            switch (menuId)
            {
                case "Ayarlar":
                    NavigationManager.PageNavigate(nameof(SettingsPage), null);
                    break;
                case "Abonelik":
                    NavigationManager.PageNavigate(nameof(SubscriptionAboutPage), null);
                    break;
                case "Yorum Akışı":
                    NavigationManager.PageNavigate(nameof(FlowPage), null);
                    break;
                case "Hakkında":
                    NavigationManager.PageNavigate(nameof(AboutPage), null);
                    break;
                default:
                    // Any other id opens ListsPage and passes the id along, so "Favoriler" opens
                    // ListsPage with "Favoriler".
                    NavigationManager.PageNavigate(nameof(ListsPage), menuId);
                    break;
            }
        }
    }
}
