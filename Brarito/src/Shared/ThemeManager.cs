/*
 * Applies the app's light or dark theme and colours the native system bars to match, reading the
 * colours from the app's merged resource dictionaries. LoadTheme restores the choice stored under
 * the "Theme" preference, while SetTheme applies a new choice and saves it there.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Brarito.Shared
{
    public class ThemeManager
    {
        public static T GetResource<T>(string resource, ResourceType resourceType)
        {
            // The enum value is used as the index into MergedDictionaries, so colours must be the
            // first merged dictionary and styles the second.
            return (T)Application.Current.Resources.MergedDictionaries.ToList()[(int)resourceType][resource];
        }
        public static OSAppTheme CurrentTheme => Application.Current.UserAppTheme;
        public enum ResourceType
        {
            Colors,
            Styles
        }
        public static void LoadTheme(bool withoutNavbar = false)
        {
            var theme = PreferenceManager.GetPreference("Theme");
            // Only the exact string "Light" selects light; an unset value or any other value falls
            // back to dark.
            if (theme == "Light")
            {
                Application.Current.UserAppTheme = OSAppTheme.Light;
                var primaryColor = GetResource<Color>("LightPrimary", ResourceType.Colors).ToHex();
                var secondaryColor = GetResource<Color>("LightSixth", ResourceType.Colors).ToHex();
                // withoutNavbar skips only the native bar colouring; the theme itself is still
                // set.
                if (!withoutNavbar)
                    NativeManager.SetNativeBarColor(primaryColor, secondaryColor, true);
            }
            else
            {
                Application.Current.UserAppTheme = OSAppTheme.Dark;
                if (!withoutNavbar)
                    NativeManager.SetNativeBarColor(GetResource<Color>("DarkPrimary", ResourceType.Colors).ToHex(), null, false);
            }
        }
        public static void SetTheme(OSAppTheme theme)
        {
            Application.Current.UserAppTheme = theme;
            // Saves the enum name, so Light is stored as "Light", the value LoadTheme checks;
            // Unspecified is stored as "Unspecified" and later loads as dark.
            PreferenceManager.SetPreference("Theme", theme.ToString());
            if (theme == OSAppTheme.Light)
            {
                var primaryColor = GetResource<Color>("LightPrimary", ResourceType.Colors).ToHex();
                var secondaryColor = GetResource<Color>("LightSixth", ResourceType.Colors).ToHex();
                NativeManager.SetNativeBarColor(primaryColor, secondaryColor, true);
            }
            else
            {
                NativeManager.SetNativeBarColor(GetResource<Color>("DarkPrimary", ResourceType.Colors).ToHex(), null, false);
            }
        }
    }
}
