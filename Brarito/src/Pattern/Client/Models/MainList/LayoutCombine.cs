/*
 * Describes one entry of a layout list, linking a main item and episode to display text, an image,
 * a data type, a layout and a sort order, stored as a SQLite row.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models.MainList
{
    public class LayoutCombine
    {
        /// <summary>
        /// SQLite assigns Id on insert, so objects built in code keep 0 until saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MainId { get; set; }
        public int EpisodeId { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Image { get; set; }
        public DataType DataType { get; set; }
        public int LayoutId { get; set; }
        public int Order { get; set; }
        public string Date { get; set; }

        public LayoutCombine() { }

        /// <summary>
        /// Leaves Id, Order and Date unset; omitted arguments give DataType.Null and layout 0.
        /// </summary>
        public LayoutCombine(int mainId, int episodeId, string title, string subTitle, string image, DataType dataType = DataType.Null, int layoutId = 0)
        {
            MainId = mainId;
            EpisodeId = episodeId;
            Title = title;
            SubTitle = subTitle;
            Image = image;
            DataType = dataType;
            LayoutId = layoutId;
        }
    }
}
