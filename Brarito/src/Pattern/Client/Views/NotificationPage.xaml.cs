using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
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
        /// Plays the episode as the home page's episode rows do.
        /// </summary>
        private async void Notification_Tapped(object sender, EventArgs e)
        {
            CustomDataLayout view = (CustomDataLayout)sender;
            await view.PlayAnimation();
            await PagePropertyManager.MainPageViewModel.OpenEpisode(view.Data, view.DataSecondary);
        }
    }
}
