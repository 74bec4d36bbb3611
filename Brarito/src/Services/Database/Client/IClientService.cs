/*
 * Local store for client catalog data: anime, categories, home-screen layout sections, downloads,
 * avatars, borders, titles, notifications and a single Current record. Members are grouped into
 * select, update, insert and delete regions. Most collections pair a Get list with an Insert list
 * and a Delete list call. Downloads are handled one at a time. Current can only be read and
 * updated.
 */
using System.Collections.Generic;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;

namespace Brarito.Services.Database.Client
{
    public interface IClientService
    {
        /// <summary>
        /// Takes a password, in the same shape as the Init on IUserService.
        /// </summary>
        void Init(string password);

        #region : Select :
        Current GetCurrent();
        Anime GetAnime(int id);
        /// <summary>
        /// Looks up a download by episode id, while DeleteDownload takes a parameter named id.
        /// </summary>
        Download GetDownload(int episodeId);
        Avatar GetAvatar(int id);
        Border GetBorder(int id);
        Title GetTitle(int id);

        List<Anime> GetAnimeList();
        List<Category> GetCategoryList();
        List<LayoutCarousel> GetCarouselList();
        List<LayoutCombine> GetCombineList();
        /// <summary>
        /// Overload that narrows combine sections to one DataType, next to the unfiltered
        /// GetCombineList above.
        /// </summary>
        List<LayoutCombine> GetCombineList(DataType dataType);
        List<LayoutSuggestion> GetSuggestionList();
        List<Download> GetDownloadList();
        List<Avatar> GetAvatarList();
        List<Border> GetBorderList();
        List<Title> GetTitleList();
        List<Notification> GetNotificationList();
        #endregion

        #region : Update :

        void UpdateCurrent(Current item);
        void UpdateNotifications(List<Notification> list);
        #endregion

        #region : Insert :
        void InsertAnimeList(List<Anime> list);
        void InsertCategoryList(List<Category> list);
        void InsertCarouselList(List<LayoutCarousel> list);
        void InsertCombineList(List<LayoutCombine> list);
        void InsertSuggestionList(List<LayoutSuggestion> list);
        void InsertNotificationList(List<Notification> list);
        void InsertDownload(Download download);
        /// <summary>
        /// Avatars, borders and titles have no insert call of their own, so this is the only member
        /// here that writes them. Their only removal is DeleteAll.
        /// </summary>
        void InsertAll(List<Anime> animeList, List<Category> categoryList, List<LayoutCarousel> carouselList, List<LayoutCombine> combineList, List<Avatar> avatarList, List<Border> borderList, List<Title> titleList);
        #endregion

        #region : Delete :
        void DeleteAnimeList();
        void DeleteCategoryList();
        void DeleteCarouselList();
        void DeleteCombineList();
        void DeleteSuggestionList();
        void DeleteNotificationList();
        void DeleteDownload(int id);
        void DeleteDownloadAll();
        void DeleteAll();
        #endregion
    }
}
