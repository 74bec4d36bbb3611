/*
 * Describes one carousel entry with title, description, image and owning layout, stored as a
 * SQLite row.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models.MainList
{
    public class LayoutCarousel
    {
        /// <summary>
        /// Without AutoIncrement the caller must supply a unique Id; inserting a duplicate key
        /// fails.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public int LayoutId { get; set; }

        public LayoutCarousel() { }

        public LayoutCarousel(int id, string title, string description, string image, int layoutId)
        {
            Id = id;
            Title = title;
            Description = description;
            Image = image;
            LayoutId = layoutId;
        }
    }
}
