namespace Brarito.Pattern.Models
{
    /// <summary>
    /// Not a SQLite table; the body of a request to the server, carrying its comma-joined parameters.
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
