/*
 * A StackLayout that shows a card's subtitle and a comment. Each of its two bindable properties
 * has a change handler that pushes the new value into a child element created by
 * InitializeComponent: anime for the subtitle, comment for the comment.
 */
using Brarito.Pattern.Client.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomFlowComment : StackLayout
    {
        /// <summary>
        /// Binds OneTime by default, so a binding sets the value when its context is applied and
        /// does not follow later source changes.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(
            propertyName: "Content",
            returnType: typeof(Brarito.Pattern.Client.Models.MainList.LayoutCombine),
            declaringType: typeof(CustomFlowComment),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneTime,
            propertyChanged: ContentChanged);

        /// <summary>
        /// Binds OneTime by default, like ContentProperty; each new value is handed to the child
        /// comment view.
        /// </summary>
        public static readonly BindableProperty CommentProperty = BindableProperty.Create(
           propertyName: "Comment",
           returnType: typeof(Comment),
           declaringType: typeof(CustomFlowComment),
           defaultValue: null,
           defaultBindingMode: BindingMode.OneTime,
           propertyChanged: CommentChanged);

        /// <summary>
        /// Only SubTitle is copied into the label; later edits to it on the same object are not
        /// shown. A Content set back to null (a recycled card) empties the label.
        /// </summary>
        private static void ContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CustomFlowComment).anime.Text = (newValue as Brarito.Pattern.Client.Models.MainList.LayoutCombine)?.SubTitle;
        }

        /// <summary>
        /// A value that is not a Comment, or a null, reaches the child view as null.
        /// </summary>
        private static void CommentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CustomFlowComment).comment.Comment = (newValue as Comment);
        }

       
        public Brarito.Pattern.Client.Models.MainList.LayoutCombine Content
        {
            get => (Brarito.Pattern.Client.Models.MainList.LayoutCombine)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
        /// <summary>
        /// Typed wrapper over CommentProperty; setting it raises CommentChanged when the value
        /// differs.
        /// </summary>
        public Comment Comment
        {
            get => (Comment)GetValue(CommentProperty);
            set => SetValue(CommentProperty, value);
        }

        public CustomFlowComment()
        {
            // Must run first, since both change handlers dereference the anime and comment
            // elements it creates.
            InitializeComponent();
        }
    }
}
