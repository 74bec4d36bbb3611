/*
 * Backs a settings page in which each setting is a bindable property loaded at construction from
 * ThemeManager or PreferenceManager, with a matching command that writes the user's change back.
 * The theme pair and the notification pair act as radio-style checkboxes: each command sets its
 * partner to the opposite value, and only the handler whose box was turned on stores the choice.
 * The constructor creates every command first, then sets initial values by assigning the
 * properties directly rather than running the commands.
 */
using Brarito.Shared;
using MvvmHelpers;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brarito.Pattern.Client.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        private int volume;
        private bool lightThemeChecked;
        private bool darkThemeChecked;
        private bool notifyAllChecked;
        private bool notifyFavoritesChecked;
        private bool isAutoPlay;
        private bool isFullScreen;
        private bool isAutoMark;
        private bool isAskContinue;
        private bool isSensitive;

        public bool LightThemeChecked { get => lightThemeChecked; set => SetProperty(ref lightThemeChecked, value); }
        public bool DarkThemeChecked { get => darkThemeChecked; set => SetProperty(ref darkThemeChecked, value); }
        public bool NotifyAllChecked { get => notifyAllChecked; set => SetProperty(ref notifyAllChecked, value); }
        public bool NotifyFavoritesChecked { get => notifyFavoritesChecked; set => SetProperty(ref notifyFavoritesChecked, value); }
        public bool IsAutoPlay { get => isAutoPlay; set => SetProperty(ref isAutoPlay, value); }
        public bool IsFullScreen { get => isFullScreen; set => SetProperty(ref isFullScreen, value); }
        public int Volume { get => volume; set => SetProperty(ref volume, value); }
        public bool IsAutoMark { get => isAutoMark; set => SetProperty(ref isAutoMark, value); }
        public bool IsAskContinue { get => isAskContinue; set => SetProperty(ref isAskContinue, value); }
        public bool IsSensitive { get => isSensitive; set => SetProperty(ref isSensitive, value); }

        public ICommand LightThemeCheckedCommand { get; }
        public ICommand DarkThemeCheckedCommand { get; }
        public ICommand NotifyAllCheckedCommand { get; }
        public ICommand NotifyFavoritesCheckedCommand { get; }
        public ICommand AutoPlayCheckedCommand { get; }
        public ICommand FullScreenCheckedCommand { get; }
        public ICommand VolumeChangedCommand { get; }
        public ICommand AutoMarkCheckedCommand { get; }
        public ICommand AskContinueCheckedCommand { get; }
        public ICommand SensitiveCheckedCommand { get; }

        public SettingsPageViewModel()
        {
            LightThemeCheckedCommand = new Command((sender) =>
            {
                // Setting the partner to the opposite keeps exactly one theme box checked. Turning
                // light off checks dark here but applies no theme in this handler; a theme is
                // applied only in the handler whose box is turned on.
                var turned_on = sender.ToBool();
                DarkThemeChecked = !turned_on;
                if (turned_on)
                {
                    ThemeManager.SetTheme(OSAppTheme.Light);
                }
            });
            DarkThemeCheckedCommand = new Command((sender) =>
            {
                var turned_on = sender.ToBool();
                LightThemeChecked = !turned_on;
                if (turned_on)
                {
                    ThemeManager.SetTheme(OSAppTheme.Dark);
                }
            });
            // Both notification boxes share the single "IsNotifyAll" key: true means notify for
            // everything, false means favorites only, so only one value ever needs to be read
            // back.
            NotifyAllCheckedCommand = new Command((sender) =>
            {
                var turned_on = sender.ToBool();
                NotifyFavoritesChecked = !turned_on;
                if (turned_on)
                {
                    PreferenceManager.SetPreference("IsNotifyAll", true.ToString());
                }
            });
            NotifyFavoritesCheckedCommand = new Command((sender) =>
            {
                var turned_on = sender.ToBool();
                NotifyAllChecked = !turned_on;
                if (turned_on)
                {
                    PreferenceManager.SetPreference("IsNotifyAll", false.ToString());
                }
            });
            // These handlers store the command parameter converted with ToBool, not the bound
            // property, so the saved value follows what the view passes in.
            AutoPlayCheckedCommand = new Command((sender) =>
            {
                var turned_on = sender.ToBool();
                // Keys are the property names taken through nameof, and the constructor reads back
                // with the same names, so renaming a property changes its key and loses previously
                // stored values.
                PreferenceManager.SetPreference(nameof(IsAutoPlay), turned_on.ToString());
            });
            FullScreenCheckedCommand = new Command((sender) =>
            {
                PreferenceManager.SetPreference(nameof(IsFullScreen), sender.ToBool().ToString());
            });
            // The parameter is ignored here and the current Volume is stored, so this relies on
            // the binding having updated Volume before the command runs.
            VolumeChangedCommand = new Command((sender) =>
            {
                PreferenceManager.SetPreference(nameof(Volume), Volume.ToString());
            });
            AutoMarkCheckedCommand = new Command((sender) =>
            {
                PreferenceManager.SetPreference(nameof(IsAutoMark), sender.ToBool().ToString());
            });
            AskContinueCheckedCommand = new Command((sender) =>
            {
                PreferenceManager.SetPreference(nameof(IsAskContinue), sender.ToBool().ToString());
            });
            SensitiveCheckedCommand = new Command((sender) =>
            {
                PreferenceManager.SetPreference(nameof(IsSensitive), sender.ToBool().ToString());
            });

            // Any theme other than Light is shown as dark, so exactly one theme box starts
            // checked.
            if (ThemeManager.CurrentTheme == OSAppTheme.Light)
            {
                LightThemeChecked = true;
            }
            else
            {
                DarkThemeChecked = true;
            }

            // When the stored value does not convert to true, favorites-only is checked, so one
            // notification box always starts checked.
            if (PreferenceManager.GetPreference("IsNotifyAll").ToBool())
            {
                NotifyAllChecked = true;
            }
            else
            {
                NotifyFavoritesChecked = true;
            }
            IsAutoPlay = PreferenceManager.GetPreference(nameof(IsAutoPlay)).ToBool();
            IsFullScreen = PreferenceManager.GetPreference(nameof(IsFullScreen)).ToBool();
            int volValue = PreferenceManager.GetPreference(nameof(Volume)).ToInt();
            // A negative result falls back to 100; for example, a stored -1 shows 100, while a
            // stored 40 stays 40.
            Volume = volValue < 0 ? 100 : volValue;
            IsAutoMark = PreferenceManager.GetPreference(nameof(IsAutoMark)).ToBool();
            IsAskContinue = PreferenceManager.GetPreference(nameof(IsAskContinue)).ToBool();
            IsSensitive = PreferenceManager.GetPreference(nameof(IsSensitive)).ToBool();
        }
    }
}
