// Stand-in for Xamarin.CommunityToolkit's Expander: a Header that toggles IsExpanded when tapped; Content shows only while expanded.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Unlike the toolkit's Expander, this stub shows and hides Content at once through IsVisible,
    /// with no animation, and has no Direction, Command or Tapped event.
    /// </summary>
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), propertyChanged: OnHeaderChanged);

        public static new readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), propertyChanged: OnContentChanged);

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        readonly StackLayout layout = new StackLayout { Spacing = 0 };
        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            base.Content = layout;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public new View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            if (oldValue is View oldHeader)
            {
                oldHeader.GestureRecognizers.Remove(expander.headerTap);
                expander.layout.Children.Remove(oldHeader);
            }
            if (newValue is View header)
            {
                header.GestureRecognizers.Add(expander.headerTap);
                expander.layout.Children.Insert(0, header);
            }
        }

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var expander = (Expander)bindable;
            if (oldValue is View oldContent)
                expander.layout.Children.Remove(oldContent);
            if (newValue is View content)
                expander.layout.Children.Add(content);
            expander.UpdateContent();
        }

        void UpdateContent()
        {
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }
}
