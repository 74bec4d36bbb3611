/*
 * Hosts the Xamarin.Forms app on Android and turns shared-code requests into native window
 * behavior. OnCreate records the SDK level and initializes the libraries. It then subscribes to
 * NativeManager events so shared code can recolor or hide the system bars, switch orientation,
 * show a toast or end the process, and only after that loads App. SetBarColor stores the
 * light/dark choice in isLight, and SetBarVisibility reads it later. Back presses pass through a
 * chain of checks: navigation locks, an open flyout, popups, and a press-twice-to-leave guard on
 * the main page.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Brarito.Shared;
using System;
using Result = Android.App.Result;

namespace Brarito.Droid
{
    [Activity(Label = "Brarito", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Set by SetBarColor. Until a color event arrives it is false, so showing the bars applies
        /// the plain visible flags.
        /// </summary>
        bool isLight;
        /// <summary>
        /// Only one toast is kept at a time. Each new toast cancels and disposes the previous one,
        /// so messages replace each other instead of queuing.
        /// </summary>
        Toast currentToast;
        BuildVersionCodes currentVersion;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            currentVersion = Build.VERSION.SdkInt;
            // Set before LoadApplication, so the value is already there when App is constructed.
            SharedManager.OSVersion = (int)currentVersion;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(enableFastRenderer: false);
            NativeManager.ColorChanged += (color, lightColor, isLight) => SetBarColor(color, lightColor, isLight);
            NativeManager.VisibilityChanged += (visible) => SetBarVisibility(visible);
            NativeManager.OrientationChanged += (isFullscreen) => SetDeviceOrientation(isFullscreen);
            NativeManager.ToastMessageChanged += (text, isShort) =>
            {
                if (currentToast != null) {
                    currentToast.Cancel();
                    currentToast.Dispose();
                }
                currentToast = Toast.MakeText(this, text, isShort ? ToastLength.Short : ToastLength.Long);
                currentToast.Show();
            };
            NativeManager.TerminateInvoke += (s, e) => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            LoadApplication(new App());
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Request code 1 is handled as the Google sign-in result: the intent is turned into a
            // sign-in result and passed to GoogleManager.
            if (requestCode == 1) {
                var result = Android.Gms.Auth.Api.Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                GoogleManager.Instance.OnAuthCompleted(result);
            }
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials sees the permission results before the base activity does.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        public override void OnBackPressed()
        {
            // Shared code is notified of every press, even when going back is disabled.
            NavigationManager.BackButtonClick();
            if (NavigationManager.IsDisabledNavigationBack) {
                return;
            }
            // Closing an open flyout uses up the press.
            if (!ExtensionManager.IsNull(PagePropertyManager.Current) && PagePropertyManager.Current.FlyoutIsPresented) {
                PagePropertyManager.Current.FlyoutIsPresented = false;
                return;
            }
            if (NavigationManager.IsDisabledNavigationBackOther) {
                // Popups get the press with no fallback, so the page itself never goes back here.
                Rg.Plugins.Popup.Popup.SendBackPressed(null);
                return;
            }
            // On the main page with no popups, the first press only sets IsLeaveRequest and shows
            // a hint. A second press finds the flag still set and reaches the else branch, which
            // lets the activity go back.
            if (!NavigationManager.IsLeaveRequest && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count <= 0 && ExtensionManager.Search(ExtensionManager.ToDefaultString(PagePropertyManager.Current.CurrentPage), "MainPage", StringComparison.CurrentCultureIgnoreCase)) {
                NavigationManager.IsLeaveRequest = true;
                if (currentToast != null) {
                    currentToast.Cancel();
                    currentToast.Dispose();
                }
                currentToast = Toast.MakeText(this, "Çıkmak için tekrar dokun", ToastLength.Short);
                currentToast.Show();
            }
            else {
                Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed());
            }
        }
        void SetBarVisibility(bool isVisible)
        {
            // Hidden uses immersive sticky, fullscreen and hidden navigation. Visible restores the
            // light icon flags when isLight is set, or otherwise the plain visible value.
            var visibility = isVisible ? (isLight ? (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LightNavigationBar) : StatusBarVisibility.Visible) : (StatusBarVisibility)(SystemUiFlags.ImmersiveSticky | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation);
            this.Window.DecorView.SystemUiVisibility = visibility;
        }
        void SetBarColor(string color, string lightColor, bool isLight)
        {
            if (isLight) {
                // Light-icon flags exist for the status bar from M and for the navigation bar from
                // O, so older versions get lightColor. For example, API 24 gives the status bar
                // color and the navigation bar lightColor.
                Window.SetStatusBarColor(Color.ParseColor(currentVersion < BuildVersionCodes.M ? lightColor : color));
                Window.SetNavigationBarColor(Color.ParseColor(currentVersion < BuildVersionCodes.O ? lightColor : color));
            }
            else {
                Window.SetStatusBarColor(Color.ParseColor(color));
                Window.SetNavigationBarColor(Color.ParseColor(color));
            }
            // The assignment inside the condition stores isLight for SetBarVisibility. It also
            // resets the flags, so hidden bars show again.
            this.Window.DecorView.SystemUiVisibility = (this.isLight = isLight) ? (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LightNavigationBar) : StatusBarVisibility.Visible;
        }
        void SetDeviceOrientation(bool isFullscreen)
        {
            // UserLandscape lets the user turn to either landscape side; User restores free
            // rotation.
            RequestedOrientation = isFullscreen ? ScreenOrientation.UserLandscape : ScreenOrientation.User;
        }
    }
}
