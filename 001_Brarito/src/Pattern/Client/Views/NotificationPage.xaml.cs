using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        public NotificationPage()
        {
            InitializeComponent();
            List<Notification> notifications = DatabaseManager.CurrentClient.GetNotificationList().FindAll(t => !t.IsDeleted);
            // Newest first: rows are inserted in the order the episodes were found.
            BindingContext = notifications.OrderByDescending(t => t.Id).ToList();

            // Opening the list counts as seeing every notification, so the bell's badge goes.
            notifications.ForEach(t => t.IsShowed = true);
            DatabaseManager.CurrentClient.UpdateNotifications(notifications);
            PagePropertyManager.MainPageViewModel.IsNotification = false;
        }

        /// <summary>
        /// Plays the episode as ListsPage does for episode rows: the anime's current episode list
        /// is fetched, then the player opens with "sourceType,animeId,episodeId".
        /// </summary>
        private async void Notification_Tapped(object sender, EventArgs e)
        {
            CustomDataLayout view = (CustomDataLayout)sender;
            await view.PlayAnimation();
            LoadingPopup loading = new LoadingPopup();
            NavigationManager.PopupNavigate(loading);
            var content = await InitializeManager.GetContent(view.Data.ToInt());
            loading.Dispose();

            if (content.Item4 == "Connection Failed")
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası",
                "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else if (content.Item4 == "Anime Is Null")
                NavigationManager.PopupNavigate(new MessagePopup("Anime bulunamadı",
                "Bu anime bulunamadı! Bakım için kaldırılmış olabilir, lütfen gün içerisinde tekrar dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else if (content.Item1.Find(t => t.Id == view.DataSecondary.ToInt()).IsNull())
                NavigationManager.PopupNavigate(new MessagePopup("Bölüm bulunamadı",
                "Bu bölüm kaldırılmış veya değiştirilmiş. Lütfen bölümü anime sayfasından açmayı dene.",
                false, false, false, "Tamam", "img_done", "Geç", "img_cancel"));
            else
            {
                NavigationManager.CurrentContentList = content.Item1;
                NavigationManager.PageNavigate("PlayerPage", string.Format("{0},{1},{2}", VideoPlayerLibrary.SourceType.Uri, view.Data, view.DataSecondary));
            }
        }
    }
}
