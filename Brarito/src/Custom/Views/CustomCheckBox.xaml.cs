/*
 * Wraps an inner check box and label in a Grid and exposes them through bindable properties.
 * IsChecked holds the state: each change copies it to the inner check box, raises CheckChanged
 * with Data, then runs CheckedChangeCommand. Text is copied to the label, and IsUnCheckDisabled
 * turns off IsEnabled. Native_CheckedChanged writes the inner check box state back into IsChecked,
 * and Virtual_CheckedChanged flips the inner check box.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomCheckBox : Grid
    {
        public CustomCheckBox()
        {
            // Creates the Label and CheckBox that the property callbacks write to, so it must run
            // before any of those callbacks.
            InitializeComponent();
        }
        /// <summary>
        /// Handlers receive the current Data value and the new state, for example (item, true)
        /// after checking.
        /// </summary>
        public delegate void CheckBoxCheckChangedDelegate(object dataValue, bool isChecked);

        public event CheckBoxCheckChangedDelegate CheckChanged;

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(CustomCheckBox), null,
                propertyChanged: TextPropertyChanged);

        public static readonly BindableProperty DataProperty =
            BindableProperty.Create("Data", typeof(object), typeof(CustomCheckBox), null,
                propertyChanged: DataPropertyChanged);

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create("IsChecked", typeof(bool), typeof(CustomCheckBox), false,
                propertyChanged: CheckPropertyChanged);

        /// <summary>
        /// True disables the whole control through IsEnabled, so checking is blocked as well as
        /// unchecking.
        /// </summary>
        public static readonly BindableProperty IsUnCheckDisabledProperty =
            BindableProperty.Create("IsUnCheckDisabled", typeof(bool), typeof(CustomCheckBox), false,
                propertyChanged: UnCheckDisabledPropertyChanged);

        public static readonly BindableProperty CheckedChangeCommandProperty =
            BindableProperty.Create(nameof(CheckedChangeCommand), typeof(ICommand), typeof(CustomCheckBox), default(ICommand), BindingMode.OneTime);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public bool IsUnCheckDisabled
        {
            get => (bool)GetValue(IsUnCheckDisabledProperty);
            set => SetValue(IsUnCheckDisabledProperty, value);
        }

        public ICommand CheckedChangeCommand
        {
            get => (ICommand)GetValue(CheckedChangeCommandProperty);
            set => SetValue(CheckedChangeCommandProperty, value);
        }

        static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = (CustomCheckBox)bindable;

            current.Label.Text = (string)newValue;
        }

        static void DataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// Runs only when IsChecked really changes, so the same value echoed back from the inner
        /// check box ends the round trip.
        /// </summary>
        static void CheckPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = (CustomCheckBox)bindable;
            current.CheckBox.IsChecked = (bool)newValue;
            if (current.CheckChanged != null)
            {
                current.CheckChanged?.Invoke(current.Data, (bool)newValue);
            }

            // The new state is passed to both CanExecute and Execute; a null command or a false
            // CanExecute skips it.
            if (current.CheckedChangeCommand != null && current.CheckedChangeCommand.CanExecute((bool)newValue))
            {
                current.CheckedChangeCommand.Execute((bool)newValue);
            }
        }

        static void UnCheckDisabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var current = (CustomCheckBox)bindable;
            current.IsEnabled = !(bool)newValue;
        }

        /// <summary>
        /// Setting IsChecked makes CheckPropertyChanged write the same value to the check box,
        /// which raises no second change.
        /// </summary>
        void Native_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            IsChecked = e.Value;
        }

        /// <summary>
        /// Toggles the inner check box, not IsChecked; IsChecked follows only if that change
        /// reaches Native_CheckedChanged.
        /// </summary>
        void Virtual_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox.IsChecked = !CheckBox.IsChecked;
        }
    }
}
