/*
 * Page header frame with start, center and end slots; each slot setter replaces that slot's
 * children with one layout, a flag swaps the back element for the start slot, and a tap handler
 * navigates back.
 */
using Brarito.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPageHeader : Controls.CustomFrame
    {
        private bool disabledNativeBackButton;

        public bool DisabledNativeBackButton
        {
            get { return disabledNativeBackButton; }
            set
            {
                disabledNativeBackButton = value;
                // Only true changes visibility, so setting false afterwards leaves back hidden and
                // start shown.
                if (value)
                {
                    back.IsVisible = false;
                    start.IsVisible = true;
                }
            }
        }

        public StackLayout StartContent
        {
            get { return start; }
            set
            {
                // Clearing first leaves exactly one child, and the getter returns the slot itself
                // rather than the assigned layout.
                start.Children.Clear();
                start.Children.Add(value);
            }
        }

        public StackLayout CenterContent
        {
            get { return center; }
            set
            {
                center.Children.Clear();
                center.Children.Add(value);
            }
        }

        public StackLayout EndContent
        {
            get { return end; }
            set
            {
                end.Children.Clear();
                end.Children.Add(value);
            }
        }

        public CustomPageHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data argument is ignored, so every tap navigates back.
        /// </summary>
        private void ClickTapped(object data)
        {
            NavigationManager.PageNavigateBack();
        }
    }
}
