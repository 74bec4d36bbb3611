/*
 * StackLayout holding three string slots, Data, DataSecondary and DataTertiary, as bindable
 * properties. It adds no layout logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CustomDataLayout : StackLayout
    {
        /// <summary>
        /// All three properties default to OneTime binding. A binding that does not set its own
        /// mode copies the source value once, when the binding context is applied, and does not
        /// follow later changes on the source.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(string), typeof(CustomDataLayout), defaultBindingMode: BindingMode.OneTime);
        public static readonly BindableProperty DataSecondaryProperty = BindableProperty.Create(nameof(DataSecondary), typeof(string), typeof(CustomDataLayout), defaultBindingMode: BindingMode.OneTime);
        public static readonly BindableProperty DataTertiaryProperty = BindableProperty.Create(nameof(DataTertiary), typeof(string), typeof(CustomDataLayout), defaultBindingMode: BindingMode.OneTime);

        public string Data { get => (string)GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public string DataSecondary { get => (string)GetValue(DataSecondaryProperty); set => SetValue(DataSecondaryProperty, value); }
        public string DataTertiary { get => (string)GetValue(DataTertiaryProperty); set => SetValue(DataTertiaryProperty, value); }
    }
}
