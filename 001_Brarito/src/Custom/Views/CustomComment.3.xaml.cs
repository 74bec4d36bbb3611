using Xamarin.Forms;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Custom.Controls;

namespace Brarito.Custom.Views
{
    public partial class CustomComment : StackLayout
    {
        // BindableProperty: Comment
        public static readonly BindableProperty CommentProperty = BindableProperty.Create(
            nameof(Comment),
            typeof(Comment),
            typeof(CustomComment),
            null,
            BindingMode.OneTime,
            propertyChanged: CommentPropertyChanged);

        /// <summary>
        /// Each read builds a new DataTemplate, so callers get a separate template instance every
        /// time. The row it makes is an arrow icon followed by the reply view.
        /// </summary>
        DataTemplate ReplyTemplate => new DataTemplate(() =>
        {
            var replyView = new CustomCommentReply
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Binds to "." so each reply row takes its whole item from the list's binding context
            // as the Comment.
            replyView.SetBinding(CustomCommentReply.CommentProperty, new Binding("."));

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new CustomIcon
                    {
                        // Rotating the reply image by 180 degrees turns the arrow to point back
                        // toward the parent comment.
                        Source = "img_reply",
                        Rotation = 180,
                        Margin = new Thickness (0,30,0,0),
                        HeightRequest = 30,
                        WidthRequest = 30,
                        VerticalOptions = LayoutOptions.Start
                    },
                    replyView
                }
            };

            return stackLayout;
        });
    }
}
