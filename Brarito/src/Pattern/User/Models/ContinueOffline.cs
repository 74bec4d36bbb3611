/*
 * SQLite row pairing an EpisodeId with a time offset, keyed by an Id the caller assigns.
 */
using SQLite;
using System;

namespace Brarito.Pattern.User.Models
{
    public class ContinueOffline
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int EpisodeId { get; set; }

        public TimeSpan CurrentTime { get; set; }

        /// <summary>
        /// sqlite-net needs this parameterless constructor to build instances when it reads rows.
        /// </summary>
        public ContinueOffline() { }

        public ContinueOffline(int id, int episodeId, TimeSpan currentTime)
        {
            Id = id;
            EpisodeId = episodeId;
            CurrentTime = currentTime;
        }
    }
}
