/*
 * Shows a popup of actions for the title identified by mainId. The constructor reads that title's
 * list entries and resume record from the current user's database to set the toggle icons and to
 * decide whether the resume row is shown. The favorite, watching and watched handlers write each
 * change to the local database at once and set isChanged. When the popup disappears after any
 * change, the user's full list is serialized to JSON and sent to UpdateManager on a thread-pool
 * thread.
 */
using Brarito.Custom.Controls;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimeMorePopup : Custom.Views.CustomPopup
    {
        private int mainId;
        /// <summary>
        /// isChanged stays true once any toggle runs, even if a second tap restores the original
        /// state, so toggling favorite twice still triggers the upload.
        /// </summary>
        private bool isFavorite, isWatching, isWatched, isChanged;
        /// <summary>
        /// May be null when the title has no resume record; Resume_ClickTapped reads its EpisodeId.
        /// </summary>
        private Continue continueEpisode;

        public AnimeMorePopup(int mainId, string image)
        {
            this.InitializeComponent();

            this.mainId = mainId;

            this.image.Source = image;

            List<ListsItem> listsItems = DatabaseManager.CurrentUser.GetListsItemList(mainId);
            this.continueEpisode = DatabaseManager.CurrentUser.GetContinue(mainId);

            // List.Find returns null when no entry of that type exists, so each flag is true only
            // if the database already holds that entry.
            isFavorite = !ExtensionManager.IsNull(listsItems.Find(t => t.Type == ListsItem.ListType.Favorite));
            isWatching = !ExtensionManager.IsNull(listsItems.Find(t => t.Type == ListsItem.ListType.Watching));
            isWatched = !ExtensionManager.IsNull(listsItems.Find(t => t.Type == ListsItem.ListType.Watched));

            favorite.Icon = isFavorite ? "img_favorite_fill" : "img_favorite";
            watching.Icon = isWatching ? "img_watching_fill" : "img_watching";
            watched.Icon = isWatched ? "img_watched_fill" : "img_watched";

            // The resume row appears only when a resume record exists and its EpisodeId is found
            // in NavigationManager.CurrentContentList; otherwise it stays hidden.
            resumeLayout.IsVisible = !ExtensionManager.IsNull(continueEpisode) && !ExtensionManager.IsNull(NavigationManager.CurrentContentList.Find(t => t.Id == continueEpisode.EpisodeId));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The parameterless GetListsItemList call uploads every list entry of the user, not
            // only this title's, under the "ListsItems" key.
            if (this.isChanged)
                ThreadPool.QueueUserWorkItem(async (a) =>
                {
                    List<ListsItem> items = DatabaseManager.CurrentUser.GetListsItemList();
                    await UpdateManager.UpdateUserdata(new System.Collections.Specialized.ListDictionary() { { "ListsItems", ExtensionManager.SerializeWithJson(items) } });
                });
        }

        /// <summary>
        /// Each label handler forwards a tap on the text to the matching control through
        /// InvokeTapped.
        /// </summary>
        private void FavoriteLabel_Tapped(object sender, EventArgs e)
        {
            this.favorite.InvokeTapped();
        }

        private void WatchedLabel_Tapped(object sender, EventArgs e)
        {
            this.watched.InvokeTapped();
        }

        private void WatchingLabel_Tapped(object sender, EventArgs e)
        {
            this.watching.InvokeTapped();
        }

        private void ResumeLabel_Tapped(object sender, EventArgs e)
        {
            this.resume.InvokeTapped();
        }

        private void CommentLabel_Tapped(object sender, EventArgs e)
        {
            this.comment.InvokeTapped();
        }

        private void ReportLabel_Tapped(object sender, EventArgs e)
        {
            this.report.InvokeTapped();
        }

        private void Favorite_ClickTapped(object Data)
        {
            // The IsBusy flag drops taps that arrive while a toggle is in progress; the body is
            // synchronous, so the flag is cleared before the method returns.
            if (base.IsBusy)
                return;
            base.IsBusy = true;

            isChanged = true;

            // The flag is flipped first, then an entry is inserted if it is now set or deleted if
            // it is now cleared, and the icon follows the new state.
            isFavorite = !isFavorite;
            if (isFavorite)
                DatabaseManager.CurrentUser.InsertListsItem(new ListsItem(mainId, ListsItem.ListType.Favorite));
            else
                DatabaseManager.CurrentUser.DeleteListsItem(mainId, ListsItem.ListType.Favorite);
            this.favorite.Icon = isFavorite ? "img_favorite_fill" : "img_favorite";

            base.IsBusy = false;
        }

        private void Watched_ClickTapped(object Data)
        {
            if (base.IsBusy)
                return;
            base.IsBusy = true;

            isChanged = true;

            isWatched = !isWatched;
            if (isWatched)
                DatabaseManager.CurrentUser.InsertListsItem(new ListsItem(mainId, ListsItem.ListType.Watched));
            else
                DatabaseManager.CurrentUser.DeleteListsItem(mainId, ListsItem.ListType.Watched);
            this.watched.Icon = isWatched ? "img_watched_fill" : "img_watched";

            base.IsBusy = false;
        }

        private void Watching_ClickTapped(object Data)
        {
            if (base.IsBusy)
                return;
            base.IsBusy = true;

            isChanged = true;

            isWatching = !isWatching;
            if (isWatching)
                DatabaseManager.CurrentUser.InsertListsItem(new ListsItem(mainId, ListsItem.ListType.Watching));
            else
                DatabaseManager.CurrentUser.DeleteListsItem(mainId, ListsItem.ListType.Watching);
            this.watching.Icon = isWatching ? "img_watching_fill" : "img_watching";

            base.IsBusy = false;
        }

        private void Resume_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
            // The player argument is a comma-joined string of source type, title id and episode
            // id, for example "Uri,42,7" for title 42 and episode 7.
            NavigationManager.PageNavigate("PlayerPage", $"{VideoPlayerLibrary.SourceType.Uri},{mainId},{continueEpisode.EpisodeId}");
        }

        private void Comment_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
            // The comment page receives only the title id as text.
            NavigationManager.PageNavigate("CommentPage", mainId.ToString());
        }

        private void Report_ClickTapped(object Data)
        {
            if (IsBusy)
                return;
            this.IsBusy = true;

            // Without stored user info, a sign-in prompt opens instead of the report, and this
            // popup stays open; UserAuth(false) runs only if the prompt is applied.
            if (ExtensionManager.IsNull(DatabaseManager.CurrentUser.GetUserInfo()))
            {
                MessagePopup messagePopup = new MessagePopup("Brarito", $"Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");
                messagePopup.DialogClosed += async (bool isApply) =>
                {
                    if (isApply)
                        await AccountManager.UserAuth(false);
                };
                NavigationManager.PopupNavigate(messagePopup);

                base.IsBusy = false;
                return;
            }
            base.IsBusy = false;

            // With user info present, this popup closes and a ReportPopup opens for the title,
            // with 0 as its second argument.
            NavigationManager.PopupNavigateBack(this);
            NavigationManager.PopupNavigate(new ReportPopup(mainId, 0));
        }

        private void Done_ClickTapped(object Data)
        {
            // Closing here still fires OnDisappearing, which uploads any pending list changes.
            NavigationManager.PopupNavigateBack(this);
        }
    }
}
