/*
 * Pairs a layout entry with a comment so both travel as one item; either stays null under the
 * parameterless constructor.
 */
namespace Brarito.Pattern.Client.Models
{
    public class Flow
    {
        public Flow() { }

        public Flow(MainList.LayoutCombine content, Comment comment)
        {
            Content = content;
            Comment = comment;
        }
        public MainList.LayoutCombine Content { get; set; }
        public Comment Comment { get; set; }

    }
}
