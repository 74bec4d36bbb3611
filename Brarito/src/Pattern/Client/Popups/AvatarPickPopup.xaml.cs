/*
 * Shows the current client's avatars in a popup list, marking and centring the one whose id was
 * passed in, and reports a tapped avatar's id through AvatarPicked before closing. Each avatar
 * becomes an AvatarCombine entry whose IsSelected flag comes from an id comparison. Cancel closes
 * the popup without raising the event.
 */
using Brarito.Custom.Views;
using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.Popups
{
    public partial class AvatarPickPopup : CustomPopup
    {
        public delegate void AvatarPickDelegate(int avatarId);
        public event AvatarPickDelegate AvatarPicked;

        class AvatarCombine
        {
            public int Id { get; set; }
            public string Image { get; set; }
            public int Queue { get; set; }
            public bool IsSelected { get; set; }
            public AvatarCombine(int id, string image, int queue, bool isSelected)
            {
                Id = id;
                Image = image;
                Queue = queue;
                IsSelected = isSelected;
            }
        }

        int AvatarId { get; }
        List<AvatarCombine> Avatars { get; }
        public AvatarPickPopup(int avatarId)
        {
            InitializeComponent();
            AvatarId = avatarId;
            Avatars = new List<AvatarCombine>();
            // Only entries whose Id equals avatarId get IsSelected set, so an id missing from the
            // list leaves none marked.
            DatabaseManager.CurrentClient.GetAvatarList().ForEach(t => Avatars.Add(new AvatarCombine(t.Id, t.Image, t.Queue, avatarId == t.Id)));
            collection.ItemsSource = Avatars;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Centres the same entry the constructor flagged as selected, found again by id.
            collection.ScrollTo(Avatars.Find(t => t.Id == AvatarId), position: ScrollToPosition.Center, animate: false);
        }
        async void AvatarPick_Tapped(object sender, EventArgs e)
        {
            // IsBusy stops a second tap from starting another animation and event while one is in
            // progress.
            if (IsBusy) return;
            IsBusy = true;
            var view = sender as View;
            int avatarId = view.ClassId.ToInt();
            await view.PlayAnimation();
            // Subscribers hear of the pick only after the tap animation finishes and before the
            // popup closes.
            if (!AvatarPicked.IsNull()) AvatarPicked.Invoke(avatarId);
            this.PopupNavigateBack();
        }
        void Cancel_ClickTapped(object Data)
        {
            this.PopupNavigateBack();
        }
    }
}
