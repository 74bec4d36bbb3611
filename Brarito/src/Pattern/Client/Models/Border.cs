/*
 * Stores a border image with its Tier and Queue numbers as an sqlite-net row whose Id is supplied
 * by the caller, not generated.
 */
using SQLite;
using System.Collections.Generic;

namespace Brarito.Pattern.Client.Models
{
    public class Border
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Image { get; set; }

        public int Tier { get; set; }
        public int Queue { get; set; }

        public Border() { }

        public Border(int id, string image, int tier, int queue)
        {
            this.Id = id;
            this.Image = image;
            this.Tier = tier;
            this.Queue = queue;
        }
    }
}
