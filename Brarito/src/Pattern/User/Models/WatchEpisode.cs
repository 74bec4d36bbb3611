/*
 * SQLite row holding a watched flag and a MainId for each Id.
 */
using SQLite;

namespace Brarito.Pattern.User.Models
{
    public class WatchEpisode
    {
        /// <summary>
        /// This key is not auto-incremented, so the caller must give each row a unique Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public int MainId { get; set; }
        public bool IsWatched { get; set; }

        public WatchEpisode() { }

        public WatchEpisode(int id, int mainId, bool isWatched)
        {
            Id = id;
            MainId = mainId;
            IsWatched = isWatched;
        }
    }
}
