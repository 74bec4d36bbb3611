/*
 * Wraps an icon and an entry, both declared in the XAML, inside a CustomFrame with per-corner
 * radii, and exposes their settings as bindable properties. Each property's change callback copies
 * the new value onto the inner view, so values set in XAML or by binding reach the entry. Typing
 * flows back the other way through Entry_TextChanged into Text, which the TwoWay binding passes on
 * to the view model.
 */
using Brarito.Custom.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomEntry : CustomFrame
    {
        public CustomEntry()
        {
            // The change callbacks write into icon and entry, which exist only after this call.
            InitializeComponent();
        }

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(CustomEntry), null,
                propertyChanged: IconPropertyChanged);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(CustomEntry), null,
                propertyChanged: PlaceholderPropertyChanged);

        /// <summary>
        /// TwoWay, so typing reaches the bound view model property.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntry), null, BindingMode.TwoWay,
                propertyChanged: TextPropertyChanged);

        /// <summary>
        /// With int.MaxValue as the default there is no limit; a default value does not invoke the
        /// callback, so the inner entry keeps its own limit until a value is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(CustomEntry), int.MaxValue,
                propertyChanged: MaxLengthPropertyChanged);

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(CustomEntry), false,
                propertyChanged: IsReadOnlyPropertyChanged);

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// The string converts implicitly to an ImageSource: it is read as a URI if it parses as an
        /// absolute non-file URI, and as a file or resource name otherwise.
        /// </summary>
        static void IconPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomEntry)bindable).icon.Source = (string)newValue;

        static void PlaceholderPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomEntry)bindable).entry.Placeholder = (string)newValue;

        /// <summary>
        /// Pushes bound values into the entry; when the value came from typing, the entry already
        /// holds that same text.
        /// </summary>
        static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomEntry)bindable).entry.Text = (string)newValue;

        static void MaxLengthPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomEntry)bindable).entry.MaxLength = (int)newValue;

        /// <summary>
        /// A read-only entry also lets taps through, so the control's own gesture recognizers
        /// (the title picker) receive them.
        /// </summary>
        static void IsReadOnlyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = (CustomEntry)bindable;
            // The chained assignment gives both settings the same value, so false makes the entry
            // editable and tappable again in one step.
            current.entry.IsReadOnly = current.entry.InputTransparent = (bool)newValue;
        }

        /// <summary>
        /// Copies typing into Text; the same value coming back through TextPropertyChanged raises no
        /// further change.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
        }
    }
}
