/*
 * A tappable frame that shows an icon and a label. Its bindable properties' change callbacks push
 * values straight into the XAML-named image, label and size. A tap plays a fade-and-grow
 * highlight, then raises ClickTapped and runs ClickCommand, both with Data as the argument.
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
public partial class CustomImageButton : CustomFrame
{
    /// <summary>
    /// With OneTime mode, a binding to these properties sets its value once from the binding
    /// context and ignores later source changes.
    /// </summary>
    public static readonly BindableProperty IconProperty =
        BindableProperty.Create(nameof(Icon), typeof(string), typeof(CustomImageButton), defaultBindingMode: BindingMode.OneTime, propertyChanged:IconPropertyChanged);
    public static readonly BindableProperty IconSizeProperty =
        BindableProperty.Create(nameof(IconSize), typeof(double), typeof(CustomImageButton), defaultBindingMode: BindingMode.OneTime, propertyChanged:IconSizePropertyChanged);
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomImageButton), defaultBindingMode: BindingMode.OneTime, propertyChanged:TextPropertyChanged);
    public static readonly BindableProperty DataProperty =
        BindableProperty.Create(nameof(Data), typeof(object), typeof(CustomImageButton), defaultBindingMode: BindingMode.OneTime);
    public static readonly BindableProperty ClickCommandProperty =
       BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(CustomImageButton), defaultBindingMode: BindingMode.OneTime);

    private static void IconPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((CustomImageButton)bindable).image.Source = (string)newValue;

    private static void IconSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        CustomImageButton customImageButton = (CustomImageButton)bindable;
        // One IconSize sets both dimensions of the whole control, keeping it square; for example,
        // 48 requests 48 by 48.
        customImageButton.HeightRequest = (double)newValue;
        customImageButton.WidthRequest = (double)newValue;
    }

    private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue) =>
        ((CustomImageButton)bindable).label.Text = (string)newValue;

    public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public double IconSize { get => (double)GetValue(IconSizeProperty); set => SetValue(IconSizeProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public object Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
    public ICommand ClickCommand { get => (ICommand)GetValue(ClickCommandProperty); set => SetValue(ClickCommandProperty, value); }
    public event ClickTappedDelegate ClickTapped;
    public delegate void ClickTappedDelegate(object Data);
    public CustomImageButton()
    {
        InitializeComponent();
    }
    /// <summary>
    /// The handlers fire only after the highlight finishes, about 400 ms after the tap: 200 ms
    /// fading to 0.5 while scaling to 1, then 200 ms fading back out.
    /// </summary>
    private async void OnTapped(object sender, EventArgs e)
    {
        await Task.WhenAll(
            highlight.FadeTo(0.5, 200, Easing.Linear),
            highlight.ScaleTo(1, 200, Easing.Linear)
        );
        await highlight.FadeTo(0, 200, Easing.Linear);
        // Shrinking the highlight back to 0 lets the next tap grow it from nothing again.
        highlight.Scale = 0;
        // Both the event and the command may run for one tap, in this order.
        if (ClickTapped != null)
        {
            ClickTapped(Data);
        }
        // The command is skipped when CanExecute returns false for the current Data.
        if (ClickCommand != null && ClickCommand.CanExecute(Data))
        {
            ClickCommand.Execute(Data);
        }
    }
}
}
