// Stand-in for Rg.Plugins.Popup's Android entry (Popup.Init / SendBackPressed) over the popup stack of the plugins stand-in.
using System;
using System.Linq;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static void Init(Context context) => Context = context;

        /// <summary>
        /// The back key: with a popup open, the top one is removed on the main thread when its
        /// OnBackButtonPressed returns true (false keeps it open), and the key counts as handled;
        /// with none, the handler runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (top.SendBackButtonPressed())
                Device.BeginInvokeOnMainThread(() => PopupNavigation.Instance.RemovePageAsync(top));
            return true;
        }
    }
}
