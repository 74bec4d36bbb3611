/*
 * Describes one playable item of a title, with season and episode names, a file name and its queue
 * positions by season and episode. IsWatched is the only property that raises change notification,
 * so it is the one value a bound view follows after construction. It is not a constructor argument
 * and starts false.
 */
namespace Brarito.Pattern.Client.Models
{
    public class Content: MvvmHelpers.BaseViewModel
    {
        public Content() { }

        public Content(int id, int mainId, string seasonName, string episodeName, string contentName, string fileName,
            int queueSeason, int queueEpisode, string updateTime)
        {
            Id = id;
            MainId = mainId;
            SeasonName = seasonName;
            EpisodeName = episodeName;
            ContentName = contentName;
            FileName = fileName;
            QueueSeason = queueSeason;
            QueueEpisode = queueEpisode;
            UpdateTime = updateTime;
        }

        public int Id { get; set; }
        public int MainId { get; set; }
        public string SeasonName { get; set; }
        public string EpisodeName { get; set; }
        public string ContentName { get; set; }
        public string FileName { get; set; }
        public int QueueSeason { get; set; }
        public int QueueEpisode { get; set; }
        public string UpdateTime { get; set; }
        private bool isWatched;
        public bool IsWatched
        {
            get => isWatched;
            set => SetProperty(ref isWatched, value);
        }
    }
}
