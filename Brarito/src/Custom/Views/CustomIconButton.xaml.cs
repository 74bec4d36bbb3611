/*
 * A round icon button built on CustomFrame, whose XAML supplies the image, highlight and
 * notification views. The bindable properties push the icon, the frame size and the badge
 * visibility into those views. A tap runs OnTapped, either from the view or through InvokeTapped:
 * it plays the highlight animation, then raises ClickTapped and runs ClickCommand, each given the
 * Data value. Because of that, one handler can tell several buttons apart by their Data.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Brarito.Custom.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomIconButton : CustomFrame
    {
        /// <summary>
        /// OneTime bindings read their source once, so Icon, IconSize, Data and ClickCommand do not
        /// follow later changes in the view model.
        /// </summary>
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(CustomIconButton), defaultBindingMode: BindingMode.OneTime, propertyChanged: IconPropertyChanged);
        /// <summary>
        /// No default value is given, so IconSize starts at 0.0 and the frame keeps its own size
        /// until a value arrives; a default does not invoke the callback.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(nameof(IconSize), typeof(double), typeof(CustomIconButton), defaultBindingMode: BindingMode.OneTime, propertyChanged: IconSizePropertyChanged);
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create(nameof(Data), typeof(object), typeof(CustomIconButton), defaultBindingMode: BindingMode.OneTime);
        /// <summary>
        /// ClickCommand may be left null; a tap then only raises ClickTapped.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(CustomIconButton), defaultBindingMode: BindingMode.OneTime);
        // OneWay, unlike the others: the badge follows the view model.
        public static readonly BindableProperty IsNotificationProperty =
            BindableProperty.Create(nameof(IsNotification), typeof(bool), typeof(CustomIconButton), false, propertyChanged: IsNotificationPropertyChanged);

        private static void IconPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomIconButton)bindable).image.Source = (string)newValue;

        // As in CustomImageButton, this sizes the whole frame, not the 22x22 icon.
        private static void IconSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomIconButton customIconButton = (CustomIconButton)bindable;
            customIconButton.HeightRequest = (double)newValue;
            customIconButton.WidthRequest = (double)newValue;
        }

        private static void IsNotificationPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((CustomIconButton)bindable).notification.IsVisible = (bool)newValue;

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
        public object Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public ICommand ClickCommand { get => (ICommand)GetValue(ClickCommandProperty); set => SetValue(ClickCommandProperty, value); }
        public bool IsNotification { get => (bool)GetValue(IsNotificationProperty); set => SetValue(IsNotificationProperty, value); }
        /// <summary>
        /// Subscribers receive Data rather than the sender.
        /// </summary>
        public event ClickTappedDelegate ClickTapped;
        public delegate void ClickTappedDelegate(object data);

        public CustomIconButton()
        {
            // The property callbacks write into image and notification, which exist only after
            // this call.
            InitializeComponent();
        }

        /// <summary>
        /// Runs a tap from code, highlight included (used by captions beside the button).
        /// </summary>
        public void InvokeTapped() => OnTapped(this, EventArgs.Empty);

        /// <summary>
        /// As in CustomImageButton: the event, then the command, both with Data, after the ~400 ms
        /// highlight.
        /// </summary>
        private async void OnTapped(object sender, EventArgs e)
        {
            // The fade to half opacity and the growth to full size run together, so this step
            // lasts 200 ms rather than 400 ms.
            await Task.WhenAll(
                highlight.FadeTo(0.5, 200, Easing.Linear),
                highlight.ScaleTo(1, 200, Easing.Linear)
            );
            // The fade-out brings the total to about 400 ms.
            await highlight.FadeTo(0, 200, Easing.Linear);
            // Resetting Scale to 0 lets the highlight grow from nothing again on the next tap.
            highlight.Scale = 0;
            // Handlers and the command run only once the animation is done; since the method is
            // async void, InvokeTapped returns at the first await without waiting for them.
            ClickTapped?.Invoke(Data);
            // CanExecute is asked with the same Data, so a command can refuse some items; the
            // event has already been raised by this point either way.
            if (ClickCommand != null && ClickCommand.CanExecute(Data))
            {
                ClickCommand.Execute(Data);
            }
        }
    }
}
