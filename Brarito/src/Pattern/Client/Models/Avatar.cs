/*
 * Stores an avatar image and its Queue number as an sqlite-net row whose Id the caller supplies.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Avatar
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Image { get; set; }

        public int Queue { get; set; }

        public Avatar() { }

        public Avatar(int id, string image, int queue) 
        {
            this.Id = id;
            this.Image = image;
            this.Queue = queue;
        }
    }
}
