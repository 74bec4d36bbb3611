namespace Brarito.Pattern.Models
{
    /// <summary>
    /// Not a SQLite table; it only carries a single parameter string between screens.
    /// </summary>
    public class Transfer
    {
        public string Parameters { get; set; }

        public Transfer() { }

        public Transfer(string parameters)
        {
            Parameters = parameters;
        }
    }
}
