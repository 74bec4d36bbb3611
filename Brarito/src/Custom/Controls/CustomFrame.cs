using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Hides Frame's single float radius with one radius per corner ("0,30,0,30"); the Android
        /// renderer applies the four corners.
        /// </summary>
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(CustomFrame));

        public new CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
