using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brarito.Shared
{
    public static class InitializeManager
    {
        #region Enums

        public enum InitResultType
        {
            Success,
            Offline,
            Notfound,
            Failed,
            Version
        }

        #endregion Enums

        #region Properties

        public static bool IsInitialized { get; set; }

        /// <summary>
        /// Version code of this build, which the server compares with its minimum.
        /// </summary>
        private static int AppVersion => typeof(InitializeManager).Assembly.GetName().Version.Major;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Brings the stored catalogue up to date with the server. Without network or server the
        /// stored catalogue is used (Offline); with none stored, or a bad answer, it is Failed.
        /// </summary>
        public static async Task<InitResultType> InitializeAll()
        {
            Current current = DatabaseManager.CurrentClient.GetCurrent();
            string result = Connectivity.NetworkAccess == NetworkAccess.Internet
                ? await ServiceManager.PostRequest("Initialize", $"{AppVersion},{(current.IsNull() ? 0 : current.Version)}".ToTransfer())
                : string.Empty;
            InitResultType type;

            if (result == "Version")
                return InitResultType.Version;
            else if (result.IsNull())
                type = current.IsNull() ? InitResultType.Failed : InitResultType.Offline;
            else if (result == "Nothing")
                type = InitResultType.Notfound;
            else
                type = StoreCatalogue(result) ? InitResultType.Success : InitResultType.Failed;

            if (type != InitResultType.Failed)
                RenewSuggestions(type == InitResultType.Success);
            return type;
        }

        /// <summary>
        /// Episodes of an anime in season and episode order, with the user's watched marks; Item2
        /// is its seasons, Item3 the anime, Item4 the status ("Connection Failed", "Anime Is Null"
        /// or "Success").
        /// </summary>
        public static async Task<(List<Content>, List<Season>, Anime, string)> GetContent(int mainId)
        {
            Anime anime = DatabaseManager.CurrentClient.GetAnime(mainId);
            string result = await ServiceManager.PostRequest("Contents", mainId.ToString().ToTransfer());

            if (result.IsNull())
                return (null, null, anime, "Connection Failed");
            if (anime.IsNull() || result == "Not Found")
                return (null, null, anime, "Anime Is Null");

            List<WatchEpisode> watchEpisodes = DatabaseManager.CurrentUser.GetWatchEpisodeList(mainId);
            List<Content> contents = result.DeserializeWithJson<List<Content>>().OrderBy(t => t.QueueSeason).ThenBy(t => t.QueueEpisode).ToList();
            contents.ForEach(t => t.IsWatched = watchEpisodes.Exists(w => w.Id == t.Id && w.IsWatched));
            List<Season> seasons = contents.GroupBy(t => t.QueueSeason).Select((g, i) => new Season(g.First().SeasonName, g.Key, string.Empty, i == 0)).ToList();

            return (contents, seasons, anime, "Success");
        }

        /// <summary>
        /// Replaces the catalogue with the server's {"Version","UpdateTime","Global"}; false when
        /// the answer cannot be read.
        /// </summary>
        private static bool StoreCatalogue(string result)
        {
            try
            {
                JObject answer = result.DeserializeWithJson<JObject>();
                Global global = answer["Global"].ToObject<Global>();
                Current current = new Current(answer["Version"].ToObject<int>(), answer["UpdateTime"].ToString());

                DatabaseManager.CurrentClient.DeleteAll();
                DatabaseManager.CurrentClient.InsertAll(global.AnimeList, global.CategoryList, global.CarouselList, global.CombineList, global.AvatarList, global.BorderList, global.TitleList);
                DatabaseManager.CurrentClient.UpdateCurrent(current);
                AddNotifications(global.CombineList);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A notification for every newly added episode not seen before: of every anime when
        /// "IsNotifyAll" is set, else only of the user's favourites.
        /// </summary>
        private static void AddNotifications(List<LayoutCombine> combineList)
        {
            List<Notification> notifications = DatabaseManager.CurrentClient.GetNotificationList();
            List<ListsItem> favorites = DatabaseManager.CurrentUser.GetListsItemList().FindAll(t => t.Type == ListsItem.ListType.Favorite);
            bool isNotifyAll = PreferenceManager.GetPreference("IsNotifyAll").ToBool();
            string now = DateTime.Now.ToDateString("tr-TR");

            DatabaseManager.CurrentClient.InsertNotificationList(combineList
                .Where(t => t.DataType == DataType.LastAddedEpisode && !notifications.Exists(n => n.EpisodeId == t.EpisodeId) && (isNotifyAll || favorites.Exists(f => f.MainId == t.MainId)))
                .Select(t => new Notification(t.MainId, t.EpisodeId, t.Title, t.SubTitle, t.Image, false, false, now))
                .ToList());
        }

        /// <summary>
        /// "Senin için öneriler": ten active anime, picked at random among those not in the user's
        /// lists, renewed every three days and whenever the catalogue changes.
        /// </summary>
        private static void RenewSuggestions(bool isCatalogueChanged)
        {
            List<LayoutSuggestion> suggestions = DatabaseManager.CurrentClient.GetSuggestionList();
            if (!isCatalogueChanged && !suggestions.IsNull() && suggestions[0].Date.ToLong() > DateTime.Now.AddDays(-3).Ticks)
                return;

            List<ListsItem> listsItems = DatabaseManager.CurrentUser.GetListsItemList();
            Random random = new Random();
            string date = DateTime.Now.Ticks.ToString();

            DatabaseManager.CurrentClient.DeleteSuggestionList();
            DatabaseManager.CurrentClient.InsertSuggestionList(DatabaseManager.CurrentClient.GetAnimeList()
                .Where(t => t.IsActive && !listsItems.Exists(l => l.MainId == t.Id))
                .OrderBy(t => random.Next())
                .Take(10)
                .Select(t => new LayoutSuggestion(t.Id, t.Title, t.Image) { Date = date })
                .ToList());
        }

        #endregion Methods
    }
}
