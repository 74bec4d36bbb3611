/*
 * A layout entry holding only a main item, title and image, with SubTitle set to an empty string
 * rather than null.
 */
namespace Brarito.Pattern.Client.Models.MainList
{
    public class LayoutSuggestion : LayoutCombine
    {
        public LayoutSuggestion()
        {
            SubTitle = string.Empty;
        }
        public LayoutSuggestion(int mainId, string title, string image)
        {
            MainId = mainId;
            Title = title;
            Image = image;
            SubTitle = string.Empty;
        }
    }
}
