/*
 * Stores a category name as an sqlite-net row whose Id SQLite generates on insert.
 */
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Category
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string CategoryName { get; set; }

        /// <summary>
        /// sqlite-net builds objects for rows read from the table through this constructor.
        /// </summary>
        public Category()
        {

        }

        public Category(int id, string categoryName)
        {
            this.Id = id;
            this.CategoryName = categoryName;
        }
    }
}
