using Brarito.Pattern.Client.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    /// <summary>
    /// The avatar drawn inside its border image, 150x150 before Size scales the whole control.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomProfileImage : Grid
    {
        public CustomProfileImage()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty AvatarProperty =
            BindableProperty.Create(nameof(Avatar), typeof(Avatar), typeof(CustomProfileImage), null,
                propertyChanged: AvatarPropertyChanged);

        public static readonly BindableProperty BorderProperty =
            BindableProperty.Create(nameof(Border), typeof(Border), typeof(CustomProfileImage), null,
                propertyChanged: BorderPropertyChanged);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(double), typeof(CustomProfileImage), 1d,
                propertyChanged: SizePropertyChanged);

        public Avatar Avatar
        {
            get => (Avatar)GetValue(AvatarProperty);
            set => SetValue(AvatarProperty, value);
        }

        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        // A comment may come without an avatar or a border (id 0); that image is then left empty.
        static void AvatarPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomProfileImage)bindable).avatar.Source = ((Avatar)newValue)?.Image;

        static void BorderPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomProfileImage)bindable).border.Source = ((Border)newValue)?.Image;

        // Scale leaves the layout size at 150; callers trim it with negative margins.
        static void SizePropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomProfileImage)bindable).Scale = (double)newValue;
    }
}
