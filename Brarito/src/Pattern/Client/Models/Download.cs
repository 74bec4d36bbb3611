/*
 * Stores one downloaded episode as a SQLite row, linking its ids and title with local image and
 * file paths.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Download
    {
        public Download() { }
        public Download(int mainId, int episodeId, string title, string contentName, string imagePath, string filePath)
        {
            MainId = mainId;
            EpisodeId = episodeId;
            Title = title;
            ContentName = contentName;
            ImagePath = imagePath;
            FilePath = filePath;
        }
        /// <summary>
        /// SQLite assigns Id on insert; the constructor leaves it 0, so an unsaved instance has no
        /// usable key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MainId { get; set; }
        public int EpisodeId { get; set; }
        public string Title { get; set; }
        public string ContentName { get; set; }
        public string ImagePath { get; set; }
        public string FilePath { get; set; }

    }
}
