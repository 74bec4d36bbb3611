using System.Collections.Generic;
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Views
{
	public partial class ProfilePage : ContentPage
	{
		private sealed partial class ContentItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var dataLayout = new CustomDataLayout();
				var nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(dataLayout, nameScope);
				((INameScope)nameScope).RegisterName("dataLayout", dataLayout);
				if (dataLayout.StyleId == null)
				{
					dataLayout.StyleId = "dataLayout";
				}

				dataLayout.Orientation = StackOrientation.Horizontal;
				dataLayout.SetBinding(CustomDataLayout.DataProperty, "MainId");
				dataLayout.SetBinding(CustomDataLayout.DataSecondaryProperty, "EpisodeId");
				dataLayout.SetBinding(CustomDataLayout.DataTertiaryProperty, "SubTitle");
				dataLayout.Spacing = 5;
				dataLayout.Margin = new Thickness(5, 0, 5, 0);

				// Resolved by walking up the visual tree to the ProfilePageViewModel, so the tap
				// command comes from the page's view model rather than from the row's own item
				// binding context.
				var ancestorSource = ((IMarkupExtension<RelativeBindingSource>)new RelativeSourceExtension
				{
					AncestorType = typeof(ProfilePageViewModel)
				}).ProvideValue(null);

				var tapGesture = new TapGestureRecognizer();
				// OneTime binding: the command is read once when the row is built, and a later
				// change to ContentCommand does not reach existing rows.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ContentCommand", BindingMode.OneTime, source: ancestorSource));
				// The parameter is the layout itself, not the item, so the command reads MainId,
				// EpisodeId and SubTitle from the layout's bound data properties.
				tapGesture.CommandParameter = dataLayout;
				dataLayout.GestureRecognizers.Add(tapGesture);

				var image = new CachedImage
				{
					Style = FindStyle("CacheImage"),
				};
				image.SetBinding(CachedImage.SourceProperty, "Image");
				image.Aspect = Aspect.AspectFit;
				image.HeightRequest = 50;
				image.WidthRequest = 50;
				// A 60 corner size on a 50x50 image rounds all four corners fully, so the
				// thumbnail renders close to a circle.
				image.Transformations.Add(new CornersTransformation
				{
					TopLeftCornerSize = 60,
					TopRightCornerSize = 60,
					BottomLeftCornerSize = 60,
					BottomRightCornerSize = 60,
					CornersTransformType = CornerTransformType.AllRounded,
				});
				dataLayout.Children.Add(image);

				var titleLabel = new Label();
				titleLabel.SetBinding(Label.TextProperty, "Title");
				titleLabel.FontSize = 14;
				titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
				titleLabel.Margin = new Thickness(5, 0, 5, 0);
				titleLabel.HorizontalTextAlignment = TextAlignment.Center;
				titleLabel.VerticalTextAlignment = TextAlignment.Center;
				dataLayout.Children.Add(titleLabel);

				return dataLayout;
			}

			private Style FindStyle(string key)
			{
				// Lookup order: each parent element's resources, then parent dictionaries, then
				// application resources. The first match wins, and a missing key throws rather
				// than returning null.
				if (parentValues != null)
				{
					foreach (var parent in parentValues)
					{
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
						{
							// The cast throws if the key maps to something other than a Style.
							return (Style)value;
						}
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
						{
							return (Style)dictionaryValue;
						}
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
				{
					return (Style)appValue;
				}
				throw new KeyNotFoundException(key);
			}
		}
	}
}
