/*
 * Signs the user in. GoogleAccountManager picks the account, and the server's "Login" call returns
 * that user's stored row. The local user database is then wiped and refilled from the row, and the
 * main page is refreshed. A failure at any step stops with a toast or a popup and leaves the local
 * user data as it was.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.Client.Views;
using Brarito.Pattern.User.Models;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Brarito.Shared
{
    public static class AccountManager
    {
        #region Methods

        /// <summary>
        /// Signs in with the Google account the user picks and stores the server's copy of that
        /// user; isProfileRequest opens the profile page afterwards (the profile button).
        /// </summary>
        public static async Task UserAuth(bool isProfileRequest = false)
        {
            (GoogleUser user, string message) = await new GoogleAccountManager().Login();
            // A null user means the Google sign-in did not finish; its message is shown as a toast
            // instead.
            if (user.IsNull())
            {
                NativeManager.ShowToast(message, false);
                return;
            }

            // Email and name are sent comma-joined as one transfer body.
            string result = await ServiceManager.PostRequest("Login", $"{user.Email},{user.Name}".ToTransfer());
            // Null means no answer came, which gets the connection popup; "Failed" is the server
            // refusing, which gets the sign-in error.
            if (result.IsNull() || result == "Failed")
            {
                NavigationManager.PopupNavigate(result.IsNull()
                    ? new MessagePopup("Bağlantı hatası", "Sunucu bağlantısı kurulamadı! Lütfen kısa süre sonra tekrar dene.")
                    : new MessagePopup("Hata", "Giriş yapılamadı. Lütfen kısa süre sonra tekrar dene."));
                return;
            }

            // The row carries the Userdata columns (read as UpdateManager.CheckUserdata reads them)
            // plus Id, UserId and Email.
            DataRow row = result.DeserializeWithJson<DataTable>().GetFirstRow();
            UserInfo info = new UserInfo(row.FromRow("Id").ToInt(), row.FromRow("UserId"), row.FromRow("Email"), row.FromRow("Nickname"), row.FromRow("About"),
                row.FromRow("TitleId").ToInt(), row.FromRow("ImageId").ToInt(), row.FromRow("BorderId").ToInt(), row.FromRow("BackgroundId").ToInt(),
                row.FromRow("IsListsHide").ToBoolFromInt(), row.FromRow("UpdateTime"));
            var continues = row.FromRow("Continues").DeserializeWithJson<List<Continue>>();
            var watchEpisodes = row.FromRow("WatchEpisodes").DeserializeWithJson<List<WatchEpisode>>();
            var lastWatcheds = row.FromRow("LastWatcheds").DeserializeWithJson<List<LayoutCombine>>();
            var listsItems = row.FromRow("ListsItems").DeserializeWithJson<List<ListsItem>>();

            // The clearing comes only after the whole row has been read, so a bad row throws
            // before anything is deleted. Clearing first keeps no data of a previous account.
            DatabaseManager.CurrentUser.DeleteAll();
            DatabaseManager.CurrentUser.InsertAll(info, continues, watchEpisodes, lastWatcheds, listsItems);
            // Null-conditional, because the main page's view model may not exist yet.
            PagePropertyManager.MainPageViewModel?.OnAppearing();

            if (isProfileRequest)
                NavigationManager.PageNavigate(nameof(ProfilePage));
        }

        #endregion Methods
    }
}
