/*
 * Activity indicator driven by one bindable IsLoading flag: setting it true shows and starts the
 * spinner together, and setting it false hides and stops it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomActivityIndicator : ActivityIndicator
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(CustomActivityIndicator), propertyChanged: IsLoadingPropertyChanged);

        static void IsLoadingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customActivityIndicator = (CustomActivityIndicator)bindable;

            // Assigns IsRunning and IsVisible from the same value, so through this path the
            // indicator is not left spinning while hidden or visible while stopped.
            customActivityIndicator.IsVisible = customActivityIndicator.IsRunning = (bool)newValue;
        }

        public bool IsLoading
        {        
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public CustomActivityIndicator()
        {
            // IsLoading defaults to false, and setting false again raises no property change, so
            // the constructor has to hide the indicator itself.
            IsVisible = false;
            IsRunning = false;
        }
    }
}
