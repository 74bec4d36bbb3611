/*
 * Holds one anime record as an sqlite-net table row keyed by Id, with categories and tags each
 * kept in a single string, plus adult and active flags. Rows read back from the table use the
 * parameterless constructor, while the full constructor copies every value as given.
 */
using SQLite;
using System.Net.Http.Json;

namespace Brarito.Pattern.Client.Models
{
    public class Anime
    {
        /// <summary>
        /// No AutoIncrement, so callers supply Id, and a repeated value clashes with an existing
        /// row.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public int RouteId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Categories { get; set; }

        public string Tags { get; set; }

        public string Path { get; set; }

        public string Image { get; set; }

        public string ShowcaseImage { get; set; }

        public bool IsAdult { get; set; }

        public bool IsActive { get; set; }

        public Anime() { }

        public Anime(int id, int routeId, string title, string description, string categories, string tags, string path, string image, string showcaseImage, bool isAdult, bool isActive)
        {
            this.Id = id;
            this.RouteId = routeId;
            this.Title = title;
            this.Description = description;
            this.Categories = categories;
            this.Tags = tags;
            this.Path = path;
            this.Image = image;
            this.ShowcaseImage = showcaseImage;
            this.IsAdult = isAdult;
            this.IsActive = isActive;
        }
    }
}
