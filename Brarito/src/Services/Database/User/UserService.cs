/*
 * Keeps the signed-in user's data in its own encrypted SQLite file, user.db3: profile, playback
 * positions, watched episodes, a last-watched list that InsertLastWatched caps at 15 entries, and
 * list memberships. Init opens the connection and creates the tables, and it must succeed before
 * any other call. Reads return null or empty lists when nothing matches. Writes report failures
 * through ExceptionCatch, while deletes pass exceptions to the caller. InsertAll and DeleteAll let
 * a full copy from the server replace the local data, as UpdateManager does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using SQLite;
using Xamarin.Essentials;
namespace Brarito.Services.Database.User
{
    public class UserService : IUserService
    {
        private SQLiteConnection Connection { get; set; }
        public void Init(string password)
        {
            if (!Connection.IsNull())
                return;
            // Uses the password as the encryption key for this file, which is separate from
            // client.db3.
            var options = new SQLiteConnectionString(Path.Combine(FileSystem.AppDataDirectory, "user.db3"), true, key: password);
            Connection = new SQLiteConnection(options);
            // Table creation failures reach only ExceptionCatch; Connection is cleared, so the
            // next Init opens it again and retries the tables.
            try
            {
                Connection.CreateTable<UserInfo>();
                Connection.CreateTable<Pattern.User.Models.Continue>();
                Connection.CreateTable<Pattern.User.Models.ContinueOffline>();
                Connection.CreateTable<WatchEpisode>();
                Connection.CreateTable<LayoutCombine>();
                Connection.CreateTable<ListsItem>();
            }
            catch (Exception ex)
            {
                Connection.Dispose();
                Connection = null;
                ExceptionCatch.Execute(ex);
            }
        }

        public UserInfo GetUserInfo() => Connection.Table<UserInfo>().FirstOrDefault();
        /// <summary>
        /// Compares Id with the main id, so a Continue row's Id is the main id itself and not a row
        /// counter.
        /// </summary>
        public Pattern.User.Models.Continue GetContinue(int mainId) => Connection.Table<Pattern.User.Models.Continue>().Where(t => t.Id == mainId).FirstOrDefault();
        public ContinueOffline GetContinueOffline(int mainId) => Connection.Table<ContinueOffline>().Where(t => t.Id == mainId).FirstOrDefault();
        /// <summary>
        /// Compares Id with the episode id, while GetWatchEpisodeList(int) filters by MainId.
        /// </summary>
        public WatchEpisode GetWatchEpisode(int episodeId) => Connection.Table<WatchEpisode>().Where(t => t.Id == episodeId).FirstOrDefault();
        public ListsItem GetListsItem(int mainId) => Connection.Table<ListsItem>().Where(t => t.MainId == mainId).FirstOrDefault();
        public List<Pattern.User.Models.Continue> GetContinueList() => Connection.Table<Pattern.User.Models.Continue>().ToList();
        public List<WatchEpisode> GetWatchEpisodeList(int mainId) => Connection.Table<WatchEpisode>().Where(t => t.MainId == mainId).ToList();
        public List<WatchEpisode> GetWatchEpisodeList() => Connection.Table<WatchEpisode>().ToList();
        /// <summary>
        /// Last-watched entries live in this database's own LayoutCombine table, apart from the
        /// LayoutCombine table in client.db3.
        /// </summary>
        public List<LayoutCombine> GetLastWatchedList() => Connection.Table<LayoutCombine>().ToList();
        public List<ListsItem> GetListsItemList(int mainId) => Connection.Table<ListsItem>().Where(t => t.MainId == mainId).ToList();
        public List<ListsItem> GetListsItemList() => Connection.Table<ListsItem>().ToList();
        public void UpdateUserInfo(UserInfo item)
        {
            try
            {
                Connection.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void UpdateContinue(Pattern.User.Models.Continue item)
        {
            try
            {
                // Continue's primary key is Id (the main id), so saving a new position for the
                // same main id overwrites the earlier one.
                Connection.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void UpdateContinueOffline(ContinueOffline item)
        {
            try
            {
                Connection.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void UpdateWatchEpisode(WatchEpisode item)
        {
            try
            {
                Connection.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertLastWatched(LayoutCombine item)
        {
            try
            {
                // Starting value used when the table is empty or the largest Order has reached
                // int.MaxValue.
                var order = 1;
                var items = Connection.Table<LayoutCombine>().ToList();
                var old = items.Find(t => t.MainId == item.MainId);
                // On an empty table Find never calls its predicate, so Min and Max are not run on
                // an empty list, and min and max stay null.
                var min = items.Find(t => t.Order == items.Min(o => o.Order));
                var max = items.Find(t => t.Order == items.Max(o => o.Order));
                // An existing entry with the same MainId is removed so the title moves to the
                // newest position; otherwise the lowest Order is dropped, but only when exactly 15
                // rows exist. Example: with orders 3 to 17 and a new MainId, the row with order 3
                // is deleted and the new item is inserted with order 18.
                if (!old.IsNull())
                    Connection.Delete<LayoutCombine>(old.Id);
                else if (items.Count == 15)
                    Connection.Delete<LayoutCombine>(min.Id);
                // max was read before the delete, so re-adding the current newest entry (order 17)
                // still gives 18; once the largest Order is int.MaxValue, numbering restarts at 1.
                if (!max.IsNull())
                    order = max.Order == int.MaxValue ? 1 : max.Order + 1;
                item.Order = order;
                Connection.Insert(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertListsItem(ListsItem item)
        {
            try
            {
                Connection.Insert(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        /// <summary>
        /// UserInfo is inserted first, then each list in its own transaction; a failure at any step
        /// skips all the steps after it.
        /// </summary>
        public void InsertAll(UserInfo userInfo, List<Pattern.User.Models.Continue> continueList, List<WatchEpisode> watchEpisodeList, List<LayoutCombine> lastWatchedList, List<ListsItem> listsItemList)
        {
            try
            {
                Connection.Insert(userInfo);
                Connection.InsertAll(continueList);
                Connection.InsertAll(watchEpisodeList);
                Connection.InsertAll(lastWatchedList);
                Connection.InsertAll(listsItemList);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void DeleteUser()
        {
            Connection.DeleteAll<UserInfo>();
        }
        public void DeleteLastWatched(int episodeId)
        {
            // Removes only the first entry that matches EpisodeId; nothing happens when there is
            // none.
            var item = Connection.Table<LayoutCombine>().Where(t => t.EpisodeId == episodeId).FirstOrDefault();
            if (!item.IsNull())
                Connection.Delete<LayoutCombine>(item.Id);
        }
        public void DeleteLastWatchedAll()
        {
            Connection.DeleteAll<LayoutCombine>();
        }
        public void DeleteListsItem(int mainId, ListsItem.ListType type)
        {
            // MainId and Type must both match, so an entry of another list type for the same main
            // id is kept.
            var item = Connection.Table<ListsItem>().Where(t => t.MainId == mainId && t.Type == type).FirstOrDefault();
            if (!item.IsNull())
                Connection.Delete<ListsItem>(item.Id);
        }
        /// <summary>
        /// ContinueOffline rows are not cleared, so offline positions survive a reload from the
        /// server.
        /// </summary>
        public void DeleteAll()
        {
            Connection.DeleteAll<UserInfo>();
            Connection.DeleteAll<Pattern.User.Models.Continue>();
            Connection.DeleteAll<WatchEpisode>();
            Connection.DeleteAll<LayoutCombine>();
            Connection.DeleteAll<ListsItem>();
        }
    }
}
