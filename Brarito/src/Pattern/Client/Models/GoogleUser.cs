/*
 * Holds a user's name and email as two plain strings.
 */
namespace Brarito.Pattern.Client.Models
{
    public class GoogleUser
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
