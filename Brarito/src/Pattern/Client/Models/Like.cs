/*
 * Pairs a like type code with its count; the parameterless constructor leaves both at zero.
 */
namespace Brarito.Pattern.Client.Models
{
    public class Like
    {
        public int LikeType { get; set; }
        public int Count { get; set; }
        public Like()
        {
        }

        public Like(int likeType, int count)
        {
            LikeType = likeType;
            Count = count;
        }
    }
}
