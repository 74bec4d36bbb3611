/*
 * SQLite row tagging a MainId with one of three list kinds; nothing here blocks duplicate MainId
 * and Type pairs.
 */
using SQLite;

namespace Brarito.Pattern.User.Models
{
    public class ListsItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MainId { get; set; }
        public ListType Type { get; set; }

        public ListsItem() { }

        /// <summary>
        /// Id stays zero here, so AutoIncrement assigns it on insert.
        /// </summary>
        public ListsItem(int mainId, ListType type)
        {
            MainId = mainId;
            Type = type;
        }

        /// <summary>
        /// sqlite-net stores this as its integer value by default.
        /// </summary>
        public enum ListType { Favorite, Watching, Watched }
    }
}
