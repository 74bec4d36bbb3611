/*
 * Stores a named title with a sort position as a SQLite row; the caller supplies Id, since it has
 * no AutoIncrement.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Title
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Queue { get; set; }

        public Title() { }

        public Title(int id, string name, int queue)
        {
            Id = id;
            Name = name;
            Queue = queue;
        }
    }
}
