using Brarito.Custom.Controls;
using Brarito.Pattern.Client.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// A new row tree, gesture and transformation are built for every item the template
        /// creates.
        /// </summary>
        private DataTemplate CreateContentTemplate()
        {
            return new DataTemplate(() =>
            {
                var dataLayout = new CustomDataLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
                dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
                dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");

                // The whole CustomDataLayout is passed as the command parameter, so ContentCommand
                // receives the layout carrying MainId, EpisodeId and SubTitle rather than the
                // bound item itself.
                var tapGesture = new TapGestureRecognizer { CommandParameter = dataLayout };
                // The command is looked up on the nearest ancestor whose BindingContext is a
                // ProfilePageViewModel, because each row's own BindingContext is its item. OneTime
                // means a command replaced later is not picked up.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ContentCommand", BindingMode.OneTime,
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfilePageViewModel))));
                dataLayout.GestureRecognizers.Add(tapGesture);

                var image = new CachedImage
                {
                    Style = (Style)(Resources.TryGetValue("CacheImage", out var style)
                        ? style
                        : Application.Current.Resources["CacheImage"]),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 50,
                    WidthRequest = 50
                };
                image.SetBinding(CachedImage.SourceProperty, "Image");
                // Corner sizes of 60 on a 50-unit image round every corner fully, giving a
                // circular thumbnail.
                image.Transformations.Add(new CornersTransformation
                {
                    TopLeftCornerSize = 60,
                    TopRightCornerSize = 60,
                    BottomLeftCornerSize = 60,
                    BottomRightCornerSize = 60,
                    CornersTransformType = CornerTransformType.AllRounded
                });
                dataLayout.Children.Add(image);

                var titleLabel = new Label
                {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(5, 0, 5, 0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                dataLayout.Children.Add(titleLabel);

                return dataLayout;
            });
        }
    }
}
