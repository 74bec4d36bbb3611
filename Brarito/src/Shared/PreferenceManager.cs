using Xamarin.Essentials;

namespace Brarito.Shared
{
    public static class PreferenceManager
    {
        #region Methods

        /// <summary>
        /// A key never set gives null.
        /// </summary>
        public static string GetPreference(string key) => Preferences.Get(key, null);

        public static void SetPreference(string key, string value) => Preferences.Set(key, value);

        #endregion Methods
    }
}
