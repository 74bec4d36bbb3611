/*
 * A Grid-based search control: a tap first awaits PlayLowerAnimation on the control, then runs the
 * bindable ClickCommand if one is set and allows execution.
 */
using System;
using System.Windows.Input;
using Brarito.Shared;
using static Brarito.Shared.ExtensionManager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomMainSearch : Grid
    {
        /// <summary>
        /// OneTime mode means a bound command is read once, and later changes in the binding source
        /// are not picked up.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(propertyName: "ClickCommand", returnType: typeof(ICommand), declaringType: typeof(CustomMainSearch), defaultBindingMode: BindingMode.OneTime);

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public CustomMainSearch()
        {
            InitializeComponent();
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            await this.PlayLowerAnimation();

            // The command runs only after the animation finishes. Null is passed as its parameter,
            // so CanExecute and Execute get no argument.
            if (ClickCommand != null && ClickCommand.CanExecute(null))
            {
                ClickCommand.Execute(null);
            }
        }
    }
}
