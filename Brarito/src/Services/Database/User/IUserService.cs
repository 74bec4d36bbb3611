/*
 * Local store for per-user data: profile info, continue-watching entries and their offline
 * variant, watched episodes, last-watched items and list entries. Lookups are keyed by a main id
 * or an episode id. InsertAll and DeleteAll write and clear every collection in one call.
 */
using System.Collections.Generic;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;

namespace Brarito.Services.Database.User
{
    public interface IUserService
    {
        void Init(string password);

        #region : Select :
        UserInfo GetUserInfo();
        Continue GetContinue(int mainId);
        ContinueOffline GetContinueOffline(int mainId);
        WatchEpisode GetWatchEpisode(int episodeId);
        ListsItem GetListsItem(int mainId);

        List<Continue> GetContinueList();
        List<WatchEpisode> GetWatchEpisodeList(int mainId);
        List<WatchEpisode> GetWatchEpisodeList();
        /// <summary>
        /// Last-watched items reuse the client-side LayoutCombine model, which is why the MainList
        /// namespace is imported.
        /// </summary>
        List<LayoutCombine> GetLastWatchedList();
        List<ListsItem> GetListsItemList(int mainId);
        List<ListsItem> GetListsItemList();
        #endregion

        #region : Update :
        void UpdateUserInfo(UserInfo item);
        void UpdateContinue(Continue item);
        void UpdateContinueOffline(ContinueOffline item);
        void UpdateWatchEpisode(WatchEpisode item);
        #endregion

        #region : Insert :
        void InsertLastWatched(LayoutCombine item);
        void InsertListsItem(ListsItem item);
        void InsertAll(UserInfo userInfo, List<Continue> continueList, List<WatchEpisode> watchEpisodeList, List<LayoutCombine> lastWatchedList, List<ListsItem> listsItemList);

        #endregion

        #region : Delete :
        void DeleteUser();
        void DeleteLastWatched(int episodeId);
        void DeleteLastWatchedAll();
        /// <summary>
        /// Matches on both main id and list type. Because GetListsItemList(mainId) also returns a
        /// list, one main id may map to several entries.
        /// </summary>
        void DeleteListsItem(int mainId, ListsItem.ListType type);
        void DeleteAll();
        #endregion
    }
}
