/*
 * A Frame that shows a loading spinner while a bound boolean is true: each change to IsLoading
 * runs one callback that sets the frame's visibility and its ActivityIndicator content together.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomLoading : Frame
    {
        /// <summary>
        /// Defaults to false and binds one way; the callback below runs only when the value
        /// changes.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty =
            BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(CustomLoading), default(bool), BindingMode.OneWay, null, IsLoadingPropertyChanged);

        private static void IsLoadingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomLoading customLoading = (CustomLoading)bindable;
            // The cast assumes the frame's content is an ActivityIndicator; any other content
            // makes it throw.
            var activityIndicator = (ActivityIndicator)customLoading.Content;
            // The chained assignment gives the indicator and the frame the same visibility, so
            // true shows both and false hides both.
            bool isLoading = activityIndicator.IsVisible = customLoading.IsVisible = (bool)newValue;
            activityIndicator.IsRunning = isLoading;
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public CustomLoading()
        {
            // Loads the XAML content, which the property callback reads through Content.
            InitializeComponent();
        }
    }
}
