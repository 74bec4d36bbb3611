/*
 * Keeps the local user record in step with the server. CheckUserdata sends the user id and last
 * update time; when the server returns a newer record, it replaces every synced user table with
 * the server copy, and on a "Wrong" reply it signs the user out. UpdateUserdata sends changes
 * stamped with the server's time and, on success, stores that stamp as the local UpdateTime that
 * CheckUserdata sends next.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.User.Models;
using Xamarin.Forms;
namespace Brarito.Shared
{
    public class UpdateManager
    {
        public static async Task<string> CheckUserdata()
        {
            // Stays empty when no user is stored, so the caller gets an empty string and no
            // request is made.
            var result = string.Empty;
            var info = DatabaseManager.CurrentUser.GetUserInfo();
            if (!info.IsNull())
            {
                result = await ServiceManager.PostRequest("Userdata", $"{info.UserId},{info.UpdateTime}".ToTransfer());
                // A null, "Nothing" or "Wrong" reply leaves local data untouched here; any other
                // reply is read as a JSON table.
                if (!result.IsNull() && result != "Nothing" && result != "Wrong")
                {
                    var firstRow = result.DeserializeWithJson<DataTable>().GetFirstRow();
                    // An Id of 0 or less in the first row means there is no usable record, and
                    // nothing is replaced.
                    if (firstRow.FromRow("Id").ToInt() > 0)
                    {
                        info.Nickname = firstRow.FromRow("Nickname");
                        info.About = firstRow.FromRow("About");
                        info.TitleId = firstRow.FromRow("TitleId").ToInt();
                        info.ImageId = firstRow.FromRow("ImageId").ToInt();
                        info.BorderId = firstRow.FromRow("BorderId").ToInt();
                        info.BackgroundId = firstRow.FromRow("BackgroundId").ToInt();
                        info.IsListsHide = firstRow.FromRow("IsListsHide").ToBoolFromInt();
                        info.UpdateTime = firstRow.FromRow("UpdateTime");
                        var continues = firstRow.FromRow("Continues").DeserializeWithJson<List<Brarito.Pattern.User.Models.Continue>>();
                        var watchEpisodes = firstRow.FromRow("WatchEpisodes").DeserializeWithJson<List<WatchEpisode>>();
                        var lastWatcheds = firstRow.FromRow("LastWatcheds").DeserializeWithJson<List<Pattern.Client.Models.MainList.LayoutCombine>>();
                        var listsItems = firstRow.FromRow("ListsItems").DeserializeWithJson<List<ListsItem>>();
                        // DeleteAll runs before InsertAll so the stored user rows are replaced by
                        // the server copy instead of being mixed with it.
                        DatabaseManager.CurrentUser.DeleteAll();
                        DatabaseManager.CurrentUser.InsertAll(info, continues, watchEpisodes, lastWatcheds, listsItems);
                        if (!PagePropertyManager.MainPageViewModel.IsNull())
                            PagePropertyManager.MainPageViewModel.OnAppearing();
                    }
                }
                else if (result == "Wrong")
                {
                    // The local user row is removed before logging out and showing the popup.
                    DatabaseManager.CurrentUser.DeleteUser();
                    await new GoogleAccountManager().Logout();
                    NavigationManager.PopupNavigate(new MessagePopup("Güvenlik uyarısı", "Başka bir cihazdan şifre değiştirilmiş. Oturumun kapatıldı.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                }
            }
            return result;
        }
        public static async Task<string> UpdateUserdata(ListDictionary list)
        {
            var serverTime = await ServiceManager.GetServerTime();
            var info = DatabaseManager.CurrentUser.GetUserInfo();
            if (info.IsNull() || serverTime.ToLong() <= 0)
                return string.Empty;
            // The server time is read as ticks and formatted with the tr-TR culture; this same
            // string is sent and, on success, saved as UpdateTime.
            var dateTime = new DateTime(serverTime.ToLong()).ToDateString("tr-TR");
            var result = await ServiceManager.PostRequest("UpdateUserdata", $"{info.UserId},{dateTime},{list.SerializeWithJson()}".ToTransfer());
            if (result == "Success")
            {
                info.UpdateTime = dateTime;
                // The save is queued on the main thread, so it may finish after this method has
                // returned.
                Device.BeginInvokeOnMainThread(() => DatabaseManager.CurrentUser.UpdateUserInfo(info));
            }
            return result;
        }
    }
}
