/*
 * Wraps one encrypted SQLite connection to client.db3 in the app data folder, holding the
 * catalogue, layout, download, profile-item and notification tables. Init must succeed before any
 * other method is called, because every getter, insert and delete goes straight through Connection
 * and none of them opens it. Getters return null or an empty list when nothing matches. Inserts
 * and updates send failures to ExceptionCatch and carry on, while deletes let exceptions reach the
 * caller. DeleteAll and InsertAll cover the same seven tables, so a caller can clear and reload
 * them as a pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Shared;
using SQLite;
using Xamarin.Essentials;
namespace Brarito.Services.Database.Client
{
    public class ClientService : IClientService
    {
        /// <summary>
        /// Null until Init opens it, and set back to null when table creation fails; Init checks it
        /// so that repeated calls reuse one connection.
        /// </summary>
        private SQLiteConnection Connection { get; set; }
        public void Init(string password)
        {
            // Returns at once when Connection.IsNull() reports a connection is already set, so a
            // second call with a different password changes nothing.
            if (!Connection.IsNull())
                return;
            // The second argument stores DateTime values as ticks, and the password becomes the
            // database encryption key, so the same password is needed on every start to read
            // existing data.
            var options = new SQLiteConnectionString(Path.Combine(FileSystem.AppDataDirectory, "client.db3"), true, key: password);
            Connection = new SQLiteConnection(options);
            // A failure creating any table stops creation of the remaining tables, and the error
            // only reaches ExceptionCatch; Connection is cleared, so the next Init retries them.
            try
            {
                Connection.CreateTable<Current>();
                Connection.CreateTable<Anime>();
                Connection.CreateTable<Category>();
                Connection.CreateTable<LayoutCarousel>();
                Connection.CreateTable<LayoutCombine>();
                Connection.CreateTable<LayoutSuggestion>();
                Connection.CreateTable<Download>();
                Connection.CreateTable<Avatar>();
                Connection.CreateTable<Border>();
                Connection.CreateTable<Title>();
                Connection.CreateTable<Notification>();
            }
            catch (Exception ex)
            {
                Connection.Dispose();
                Connection = null;
                ExceptionCatch.Execute(ex);
            }
        }

        /// <summary>
        /// Returns the first row of Current, or null on an empty table.
        /// </summary>
        public Current GetCurrent() => Connection.Table<Current>().FirstOrDefault();
        public Anime GetAnime(int id) => Connection.Table<Anime>().Where(t => t.Id == id).FirstOrDefault();
        /// <summary>
        /// Looks up by EpisodeId rather than by primary key, and returns null when no download
        /// exists for that episode.
        /// </summary>
        public Download GetDownload(int episodeId) => Connection.Table<Download>().Where(t => t.EpisodeId == episodeId).FirstOrDefault();
        public Avatar GetAvatar(int id) => Connection.Table<Avatar>().Where(t => t.Id == id).FirstOrDefault();
        public Border GetBorder(int id) => Connection.Table<Border>().Where(t => t.Id == id).FirstOrDefault();
        public Title GetTitle(int id) => Connection.Table<Title>().Where(t => t.Id == id).FirstOrDefault();
        public List<Anime> GetAnimeList() => Connection.Table<Anime>().ToList();
        public List<Category> GetCategoryList() => Connection.Table<Category>().ToList();
        public List<LayoutCarousel> GetCarouselList() => Connection.Table<LayoutCarousel>().ToList();
        public List<LayoutCombine> GetCombineList() => Connection.Table<LayoutCombine>().ToList();
        /// <summary>
        /// Same table as the overload above, filtered to one DataType; an empty list means no
        /// layout of that type is stored.
        /// </summary>
        public List<LayoutCombine> GetCombineList(DataType dataType) => Connection.Table<LayoutCombine>().Where(t => t.DataType == dataType).ToList();
        public List<LayoutSuggestion> GetSuggestionList() => Connection.Table<LayoutSuggestion>().ToList();
        public List<Download> GetDownloadList() => Connection.Table<Download>().ToList();
        public List<Avatar> GetAvatarList() => Connection.Table<Avatar>().ToList();
        public List<Border> GetBorderList() => Connection.Table<Border>().ToList();
        public List<Title> GetTitleList() => Connection.Table<Title>().ToList();
        public List<Notification> GetNotificationList() => Connection.Table<Notification>().ToList();
        public void UpdateCurrent(Current item)
        {
            try
            {
                // InsertOrReplace overwrites the row with the same primary key or adds it, so
                // saving again with the same key never creates a duplicate.
                Connection.InsertOrReplace(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void UpdateNotifications(List<Notification> list)
        {
            try
            {
                // UpdateAll matches rows by primary key; a notification with no stored row is not
                // added, so new ones have to go through InsertNotificationList.
                Connection.UpdateAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertAnimeList(List<Anime> list)
        {
            try
            {
                // InsertAll runs in one transaction by default, so a failing row, such as a
                // duplicate key, leaves none of this list inserted.
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertCategoryList(List<Category> list)
        {
            try
            {
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertCarouselList(List<LayoutCarousel> list)
        {
            try
            {
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertCombineList(List<LayoutCombine> list)
        {
            try
            {
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertSuggestionList(List<LayoutSuggestion> list)
        {
            try
            {
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertNotificationList(List<Notification> list)
        {
            try
            {
                Connection.InsertAll(list);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void InsertDownload(Download item)
        {
            try
            {
                // A plain Insert fails on a duplicate primary key; that failure goes to
                // ExceptionCatch and the row is not written.
                Connection.Insert(item);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        /// <summary>
        /// Each list is inserted in its own transaction, in the order below; if one fails, the
        /// lists before it stay inserted and the ones after it are skipped.
        /// </summary>
        public void InsertAll(List<Anime> animeList, List<Category> categoryList, List<LayoutCarousel> carouselList, List<LayoutCombine> combineList, List<Avatar> avatarList, List<Border> borderList, List<Title> titleList)
        {
            try
            {
                Connection.InsertAll(animeList);
                Connection.InsertAll(categoryList);
                Connection.InsertAll(carouselList);
                Connection.InsertAll(combineList);
                Connection.InsertAll(avatarList);
                Connection.InsertAll(borderList);
                Connection.InsertAll(titleList);
            }
            catch (Exception ex)
            {
                ExceptionCatch.Execute(ex);
            }
        }
        public void DeleteAnimeList()
        {
            // The delete methods have no try block, so any SQLite exception reaches the caller
            // instead of ExceptionCatch.
            Connection.DeleteAll<Anime>();
        }
        public void DeleteCategoryList()
        {
            Connection.DeleteAll<Category>();
        }
        public void DeleteCarouselList()
        {
            Connection.DeleteAll<LayoutCarousel>();
        }
        public void DeleteCombineList()
        {
            Connection.DeleteAll<LayoutCombine>();
        }
        public void DeleteSuggestionList()
        {
            Connection.DeleteAll<LayoutSuggestion>();
        }
        public void DeleteNotificationList()
        {
            Connection.DeleteAll<Notification>();
        }
        public void DeleteDownloadAll()
        {
            Connection.DeleteAll<Download>();
        }
        /// <summary>
        /// Takes the primary key, unlike GetDownload, which searches by EpisodeId.
        /// </summary>
        public void DeleteDownload(int id)
        {
            Connection.Delete<Download>(id);
        }
        /// <summary>
        /// Clears the seven tables that InsertAll fills; rows in Current, LayoutSuggestion,
        /// Download and Notification are kept.
        /// </summary>
        public void DeleteAll()
        {
            Connection.DeleteAll<Anime>();
            Connection.DeleteAll<Category>();
            Connection.DeleteAll<LayoutCarousel>();
            Connection.DeleteAll<LayoutCombine>();
            Connection.DeleteAll<Avatar>();
            Connection.DeleteAll<Border>();
            Connection.DeleteAll<Title>();
        }
    }
}
