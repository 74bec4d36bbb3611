/*
 * Stores a saved playback position (EpisodeId and CurrentTime) under the primary key Id; the empty
 * constructor lets sqlite-net create instances when it reads rows.
 */
using System;
using SQLite;
namespace Brarito.Pattern.User.Models
{
    public class Continue
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int EpisodeId { get; set; }
        public TimeSpan CurrentTime { get; set; }
        public Continue()
        {

        }
        public Continue(int id, int episodeId, TimeSpan currentTime)
        {
            Id = id;
            EpisodeId = episodeId;
            CurrentTime = currentTime;
        }
    }
}
