using Brarito.Custom.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePopup : Brarito.Custom.Views.CustomPopup
    {
        /// <summary>
        /// Builds the row layout for the watched-items list; each row carries its entry's
        /// identifiers so the tap handler can tell which entry was chosen.
        /// </summary>
        private sealed class ItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var dataLayout = new CustomDataLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d,
                    Margin = new Thickness(5d, 0d, 5d, 0d)
                };
                // These three bindings stash MainId, EpisodeId and SubTitle on the row itself,
                // since the tap passes the row rather than its binding context.
                dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
                dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
                dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");

                var tapGesture = new TapGestureRecognizer();
                // The row's own context is the entry, so the command is found by walking up to the
                // enclosing ProfilePopup; OneTime binds it once when the row is attached.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ReadMoreCommand", BindingMode.OneTime,
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ProfilePopup))));
                // The layout is the command parameter, giving the handler access to the three
                // bound values above.
                tapGesture.CommandParameter = dataLayout;
                dataLayout.GestureRecognizers.Add(tapGesture);

                var image = new CachedImage();
                image.SetDynamicResource(VisualElement.StyleProperty, "CacheImage");
                image.SetBinding(CachedImage.SourceProperty, "Image");
                image.Aspect = Aspect.AspectFit;
                image.HeightRequest = 50d;
                image.WidthRequest = 50d;
                // Corner sizes of 60 on a 50 by 50 image round every corner fully, so the
                // thumbnail shows as a circle.
                image.Transformations.Add(new CornersTransformation
                {
                    TopLeftCornerSize = 60d,
                    TopRightCornerSize = 60d,
                    BottomLeftCornerSize = 60d,
                    BottomRightCornerSize = 60d,
                    CornersTransformType = CornerTransformType.AllRounded
                });
                dataLayout.Children.Add(image);

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleLabel.FontSize = 14d;
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                titleLabel.Margin = new Thickness(5d, 0d, 5d, 0d);
                titleLabel.HorizontalTextAlignment = TextAlignment.Center;
                titleLabel.VerticalTextAlignment = TextAlignment.Center;
                dataLayout.Children.Add(titleLabel);

                return dataLayout;
            }
        }
    }
}
