using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using MvvmHelpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.ViewModels
{
    /// <summary>
    /// Shell fills Query with "{SourceType},{animeId},{episodeId}". A Uri episode is taken from
    /// NavigationManager.CurrentContentList; a Local one from the anime's downloads, which then
    /// become that list, so the player finds the next episode in both cases.
    /// </summary>
    [QueryProperty(nameof(Query), nameof(Query))]
    public class PlayerPageViewModel : BaseViewModel
    {
        private string query;
        private Anime anime;
        private Content content;
        private SourceType sourceType;
        private bool isCommentsVisible;
        private ObservableCollection<Comment> comments;
        private int maxCount;
        private bool isRequestCompleted;

        public string Query
        {
            get => query;
            set
            {
                query = value;
                string[] values = query.Split(',');
                int mainId = values[1].ToInt();
                SourceType = (SourceType)Enum.Parse(typeof(SourceType), values[0]);
                if (SourceType == SourceType.Local)
                    NavigationManager.CurrentContentList = DatabaseManager.CurrentClient.GetDownloadList().FindAll(t => t.MainId == mainId)
                        .Select(t => new Content(t.EpisodeId, t.MainId, string.Empty, string.Empty, t.ContentName, t.FilePath, 0, 0, string.Empty)).ToList();
                // Anime and SourceType are set before Content, since the player opens the episode
                // as soon as Content reaches it.
                Anime = DatabaseManager.CurrentClient.GetAnime(mainId);
                Content = NavigationManager.CurrentContentList.Find(t => t.Id == values[2].ToInt());
            }
        }

        public Anime Anime { get => anime; set => SetProperty(ref anime, value); }
        public SourceType SourceType { get => sourceType; set => SetProperty(ref sourceType, value); }

        /// <summary>
        /// Also set by the player when it moves on to the next episode; open comments follow it.
        /// </summary>
        public Content Content
        {
            get => content;
            set
            {
                SetProperty(ref content, value);
                Comments = null;
                if (IsCommentsVisible)
                    LoadComments();
            }
        }

        public bool IsCommentsVisible
        {
            get => isCommentsVisible;
            set
            {
                SetProperty(ref isCommentsVisible, value);
                // While the panel is open the back key only closes it; PlayerPage clears this flag
                // on the back press that finds the panel closed.
                if (value)
                    NavigationManager.IsDisabledNavigationBackOther = true;
                if (value && Comments == null)
                    LoadComments();
            }
        }

        public ObservableCollection<Comment> Comments { get => comments; set => SetProperty(ref comments, value); }
        public int MaxCount { get => maxCount; set => SetProperty(ref maxCount, value); }
        public bool IsRequestCompleted { get => isRequestCompleted; set => SetProperty(ref isRequestCompleted, value); }

        public ICommand LoadRequestCommand { get; }

        public PlayerPageViewModel()
        {
            LoadRequestCommand = new Command(async () =>
            {
                (var result, int newMaxCount) = await CommentManager.GetComments(Anime.Id, Content.Id, Comments.Count);
                if (result == null && newMaxCount == 0)
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                else
                    result.ForEach(t => Comments.Add(t));
                IsRequestCompleted = true;
            });
        }

        /// <summary>
        /// The episode's comments: the first page and the total, as on the comments page.
        /// </summary>
        private async void LoadComments()
        {
            (var result, int allMaxCount) = await CommentManager.GetComments(Anime.Id, Content.Id, 0);
            if (result == null && allMaxCount == 0)
            {
                NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                return;
            }
            MaxCount = allMaxCount;
            Comments = result.ToObservableCollection();
        }
    }
}
