/*
 * Kinds of main-list content. Null is the first member, so it is the enum's default value.
 */
namespace Brarito.Pattern.Client.Models.MainList
{

    public enum DataType
    {
        Null,
        LastAddedEpisode,
        LastAddedAnime,
        Popular
    }
}
