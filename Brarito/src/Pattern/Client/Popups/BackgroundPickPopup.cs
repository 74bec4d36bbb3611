/*
 * Shows a popup listing the backgrounds from the current client's anime list, with the entry
 * matching the passed id marked selected and centered when the popup appears. Tapping an entry
 * plays its animation, raises BackgroundPicked with that entry's id, and closes the popup. Cancel
 * closes it without raising the event.
 */
using System;
using System.Collections.Generic;
using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BackgroundPickPopup
	{
		public delegate void BackgroundPickDelegate(int backgroundId);
		public event BackgroundPickDelegate BackgroundPicked;

		private int BackgroundId { get; }
		private List<BackgroundCombine> Backgrounds { get; }

		public BackgroundPickPopup(int backgroundId)
        {
            InitializeComponent();
			BackgroundId = backgroundId;

			Backgrounds = new List<BackgroundCombine>();
			// Only an entry whose Id equals the passed id gets IsSelected true; if none match, no
			// entry is marked.
			DatabaseManager.CurrentClient.GetAnimeList().ForEach(t => Backgrounds.Add(new BackgroundCombine(t.Id, t.Image, backgroundId == t.Id)));

			collection.ItemsSource = Backgrounds;
        }

		protected override void OnAppearing()
        {
			base.OnAppearing();

			collection.ScrollTo(Backgrounds.Find(t => t.Id == BackgroundId), position:ScrollToPosition.Center, animate: false);
		}

        async void BackgroundPick_Tapped(object sender, EventArgs e)
		{
            // IsBusy blocks a second tap from starting another pick while the animation is
            // awaited.
            if (IsBusy) return;
            IsBusy = true;

			View view = sender as View;
			// The id is read from the tapped view's ClassId, so each item view must carry its
			// background id there as an integer string.
			int backgroundId = view.ClassId.ToInt();

			await view.PlayAnimation();

            if(!BackgroundPicked.IsNull())
            {
				BackgroundPicked.Invoke(backgroundId);
            }

			this.PopupNavigateBack();
		}

        void Cancel_ClickTapped(object Data)
        {
			this.PopupNavigateBack();
        }

		class BackgroundCombine
        {
            public int Id { get; set; }
            public string Image { get; set; }
            public bool IsSelected { get; set; }

			public BackgroundCombine(int id, string image, bool isSelected)
            {
				Id = id;
				Image = image;
				IsSelected = isSelected;
            }
        }
	}
}
