using Brarito.Custom.Controls;
using Brarito.Pattern.Client.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views;

public
partial class ProfilePage : ContentPage
{
    /// <summary>
    /// Builds one row for the saved-items list; the returned layout is the row view, and its
    /// binding context is the row's item.
    /// </summary>
    private object LoadDataTemplate()
    {
        var dataLayout = new CustomDataLayout
        {
            Orientation = StackOrientation.Horizontal,
        };

        dataLayout.SetBinding(CustomDataLayout.DataProperty, new Binding {Path = "MainId"});
        dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, new Binding {Path = "EpisodeId"});
        dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, new Binding {Path = "SubTitle"});


        dataLayout.Spacing = 5;
        dataLayout.Margin = new Thickness(5, 0, 5, 0);
        var tapGestureRecognizer = new TapGestureRecognizer();
        // The command is looked up on the nearest ancestor whose binding context is
        // ProfilePageViewModel, because the row's own context is the item. OneTime binds it once.
        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
        {
            Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfilePageViewModel)),
            Path = "ContentCommand", Mode = BindingMode.OneTime,
        });
        // The layout itself, not its binding context, is the command parameter, so the command
        // reads the identifiers from the layout's Data properties.
        tapGestureRecognizer.CommandParameter = dataLayout;
        dataLayout.GestureRecognizers.Add(tapGestureRecognizer);

        var image = new FFImageLoading.Forms.CachedImage
        {
            Style = (Style) Resources["CacheImage"],
            Aspect = Aspect.AspectFit,
            HeightRequest = 50,
            WidthRequest = 50,
        };
        image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding
        {
            Path = "Image",
        });
        // Corner sizes of 60 on a 50-unit image round every corner fully, giving a round
        // thumbnail.
        image.Transformations.Add(new FFImageLoading.Transformations.CornersTransformation
        {
            TopLeftCornerSize = 60, TopRightCornerSize = 60, BottomLeftCornerSize = 60, BottomRightCornerSize = 60,
            CornersTransformType = FFImageLoading.Transformations.CornerTransformType.AllRounded
        });
        dataLayout.Children.Add(image);
        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, new Binding {Path = "Title",});
        titleLabel.FontSize = 14;
        // Tail truncation keeps the title on one line.
        titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
        titleLabel.Margin = new Thickness(5, 0, 5, 0);
        titleLabel.HorizontalTextAlignment = TextAlignment.Center;
        titleLabel.VerticalTextAlignment = TextAlignment.Center;
        dataLayout.Children.Add(titleLabel);
        return dataLayout;
    }
}
