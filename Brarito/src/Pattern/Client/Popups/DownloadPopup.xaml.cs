/*
 * Queues episode downloads, lists them in this popup and runs them one after another. AddRequest
 * builds a target file under the app data folder, drops any earlier entry for the same content id,
 * appends the new entry and passes it to DownloadRequest. Each DownloadCompleted callback records
 * a finished entry in the client database and then requests the first entry not yet started.
 * Cancel only flags list entries, and back or background taps are refused while ActiveDownload is
 * the bottom popup on the stack.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Brarito.Pattern.Client.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarito.Custom.Views;
using Brarito.Custom.Controls;
using static Brarito.Shared.DownloadManager;
using static Brarito.Shared.DatabaseManager;
using static Brarito.Shared.ExtensionManager;
using static Brarito.Shared.NavigationManager;
using Rg.Plugins.Popup.Services;
using static Brarito.Shared.PagePropertyManager;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadPopup : CustomPopup
    {
        #region Properties
        /// <summary>
        /// Holds at most one entry per content id because AddRequest removes duplicates before
        /// appending; the page binds to it through BindingContext.
        /// </summary>
        public List<PreDownload> DownloadingList { get; set; }
        #endregion

        #region Constructors
        public DownloadPopup()
        {
            InitializeComponent();

            DownloadingList = new List<PreDownload>();
            BindingContext = this;
            DownloadCompleted += (preDownload) =>
            {
                if (preDownload.DownloadState == DownloadState.Downloaded) 
                {
                    // A second download of an episode replaces the row kept for the first.
                    var kept = CurrentClient.GetDownload(preDownload.ContentId);
                    if (kept != null)
                        CurrentClient.DeleteDownload(kept.Id);
                    CurrentClient.InsertDownload(new Download(preDownload.MainId, preDownload.ContentId, preDownload.Title, preDownload.ContentName, preDownload.Image, preDownload.Target));
                }
                // Chains the queue: once every entry has started, FirstOrDefault yields null and
                // that null is what gets passed on.
                DownloadRequest(DownloadingList.FirstOrDefault(t => !t.IsStarted));
            };
        }
        #endregion

        #region Events
        protected override bool OnBackButtonPressed()
        {
            // PopupStack[0] is the bottom of the stack, so this returns false rather than
            // deferring to the base handler whenever ActiveDownload is the first popup pushed.
            if (PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack[0] == ActiveDownload) { return false; }
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack[0] == ActiveDownload) { return false; }
            return base.OnBackgroundClicked();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var hide = new CustomImageButton()
            {
                Icon = "img_remove",
                Text = "Gizle",
            };
            hide.ClickTapped += Hide_ClickTapped;
            // Clearing first keeps repeated appearances from stacking several hide buttons.
            buttonLayout.Children.Clear();
            buttonLayout.Children.Add(hide);
            // Brings the newest request, the last list entry, into view without animation; an
            // empty list skips the scroll.
            if (DownloadingList != null && DownloadingList.Count > 0) { collection.ScrollTo(DownloadingList[DownloadingList.Count - 1], -1, ScrollToPosition.MakeVisible, false); }
        }

        void Collection_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (collection.SelectedItem == null) { return; }
            // Resetting the selection raises this handler again, and the null check above ends
            // that second call.
            collection.SelectedItem = null;
            /// messagepopup
            var popup = new MessagePopup("İndirme hakkında", "İndirilen bölümleri,\nAna sayfa > Menü > İndirilenler sayfasından izleyebilirsin.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel");
            PopupNavigate(popup);
        }

        void Cancel_ClickTapped(object Data)
        {
            /// messagepopup
            var popup = new MessagePopup("İptal edilsin mi ?", "İndirme işlemi iptal edilsin mi ?", true, true, true, "İptal et", "img_done", "Geç", "img_cancel");
            popup.DialogClosed += (isOk) =>
            {
                if (isOk)
                {
                    // The tapped data is converted to a content id; an unknown id leaves the list
                    // unchanged.
                    var item = DownloadingList.Find(t => t.ContentId == Data.ToInt());
                    if (!item.IsNull())
                    {
                        item.IsCancelled = true;
                        // Only entries still waiting are marked Cancelled here; a started entry
                        // just carries the IsCancelled flag.
                        if (!item.IsStarted) { item.DownloadState = DownloadState.Cancelled; }
                    }
                }
            };
            PopupNavigate(popup);
        }
        #endregion

        #region Methods
        public void AddRequest(Anime anime, Content content)
        {
            /// Path
            var path = Path.Combine(FileSystem.AppDataDirectory) + string.Format("/downloads/{0}", anime.Id);
            if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
            /// Path
            var target = path + string.Format("/{0}.mp4", content.Id);
            var preDownload = new PreDownload(anime.Id, content.Id, anime.Title, content.ContentName, anime.Image, content.FileName, target, 0, DownloadState.InQueue, false, false);
            /// Delete
            DownloadingList.RemoveAll(t => t.ContentId == content.Id);
            DownloadingList.Add(preDownload);
            /// DownloadRequest
            DownloadRequest(preDownload);
        }
        #endregion

        #region ClickTapped
        /// <summary>
        /// Only closes the popup; DownloadingList is left as it is.
        /// </summary>
        void Hide_ClickTapped(object Data) { PopupNavigateBack(this); }
        #endregion
    }
}
