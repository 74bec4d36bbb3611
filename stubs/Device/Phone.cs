// Stand-in for an Android phone: launches Brarito's launcher activity, shows its screen and passes on a person's touches and keys.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.SignIn;
using Android.Widget;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Display = Xamarin.Forms.Platform.Android.Screen;

namespace Brarito.Device
{
    public sealed class Phone : IDisposable
    {
        // The longest a command may keep the app busy before the screen is shown anyway.
        static readonly TimeSpan SettleLimit = TimeSpan.FromSeconds(15);

        readonly bool ownsDataDirectory;
        Activity activity;
        MainLoop loop;
        bool sawToast, quit;
        AccountChooser chooser;

        public Phone(string dataDir = null)
        {
            ownsDataDirectory = dataDir == null;
            DataDirectory = dataDir ?? Path.Combine(Path.GetTempPath(), "brarito-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDirectory);
        }

        public string DataDirectory { get; }

        public bool Terminated => quit || Android.OS.Process.Killed || activity?.IsFinishing == true;

        // The last toast this phone showed and did not cancel.
        public string LastToast => sawToast ? Toast.LastShown : null;

        public void Start()
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = DataDirectory;
            Android.OS.Process.Killed = false;
            Activity.ActivityRequested += OnActivityRequested;
            Toast.Shown += OnToastShown;
            var launcher = Assembly.Load("BraritoDroid").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            activity = Instrumentation.Launch(launcher);
            loop = MainLoop.Current;
            Settle();
        }

        public string Screen() => chooser?.Render() ?? Display.Render();

        public string Do(string command)
        {
            var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0].ToLowerInvariant() : "screen";
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string error = null;
            switch (verb)
            {
                case "tap":
                case "longpress":
                case "doubletap":
                case "scroll":
                    error = Touch(verb, rest);
                    break;
                case "type":
                    var parts = rest.Split(' ', 2);
                    error = Touch(verb, parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                case "refresh":
                    loop.Post(_ => Display.Refresh(), null);
                    break;
                case "back":
                    loop.Post(_ => { if (chooser != null) chooser.Answer(false); else activity.OnBackPressed(); }, null);
                    break;
                case "sleep":
                    loop.Post(_ => Instrumentation.Pause(activity), null);
                    break;
                case "wake":
                    loop.Post(_ => Instrumentation.Resume(activity), null);
                    break;
                case "wait":
                    loop.RunFor(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    loop.Post(_ => Instrumentation.Pause(activity), null);
                    quit = true;
                    break;
                case "screen":
                    break;
                default:
                    error = $"? unknown command: {verb} (tap, longpress, doubletap, type, scroll, refresh, back, sleep, wake, wait, screen, quit)";
                    break;
            }
            Settle();
            return error == null ? Screen() : error + Environment.NewLine + Screen();
        }

        // A touch lands on the element numbered or named on the screen in front (the account chooser while it shows).
        string Touch(string verb, string target, string text = null)
        {
            if (chooser != null)
                return chooser.Touch(verb, target, text);
            var element = Display.Find(target);
            if (element == null)
                return $"? no element {target}";
            loop.Post(_ =>
            {
                if (verb == "tap")
                    Display.Tap(element);
                else if (verb == "longpress")
                    Display.LongPress(element);
                else if (verb == "doubletap")
                    Display.DoubleTap(element);
                else if (verb == "scroll")
                    Display.ScrollToEnd(element);
                else
                    Display.Type(element, text);
            }, null);
            return null;
        }

        // As Android does, the page in front and the popups above it are laid out at the screen's size once the app has settled.
        void Settle()
        {
            if (Terminated)
                return;
            // Unlike a real device, which keeps running on its own, the app only does work while a
            // command runs, and the waiting stops after 15 seconds or as soon as the account
            // chooser opens.
            loop.RunUntilIdle(SettleLimit, () => chooser != null);
            // A real device lays pages out at its own screen size; here the size is fixed at 360
            // by 640, or 640 by 360 when landscape is requested.
            var bounds = activity.RequestedOrientation == ScreenOrientation.UserLandscape ? new Rectangle(0, 0, 640, 360) : new Rectangle(0, 0, 360, 640);
            foreach (var page in new[] { Shell.Current?.CurrentPage ?? Application.Current?.MainPage }.Concat(PopupNavigation.Instance.PopupStack))
                page?.Layout(bounds);
            loop.RunUntilIdle(SettleLimit, () => chooser != null);
        }

        void OnToastShown(string text) => sawToast = true;

        // Request code 1 is Google sign-in: the device shows its account chooser.
        void OnActivityRequested(Activity requester, Intent intent, int requestCode)
        {
            // Only request code 1 gets a screen here; any other request shows nothing, where
            // Android would start the intent's activity.
            if (requestCode == 1)
                chooser = new AccountChooser(this, requester, intent);
        }

        public void Dispose()
        {
            Activity.ActivityRequested -= OnActivityRequested;
            Toast.Shown -= OnToastShown;
            // The next phone in this process starts without this one's popups.
            if (loop != null && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAllAsync(false);
                loop.RunUntilIdle(TimeSpan.FromSeconds(1));
            }
            if (ownsDataDirectory && Directory.Exists(DataDirectory))
                Directory.Delete(DataDirectory, true);
        }

        // The device's Google account screen: an e-mail and a name; going on with no e-mail, or back, cancels.
        sealed class AccountChooser
        {
            readonly Phone phone;
            readonly Activity requester;
            readonly Intent request;
            string email = "", name = "";

            public AccountChooser(Phone phone, Activity requester, Intent request)
            {
                this.phone = phone;
                this.requester = requester;
                this.request = request;
            }

            /// <summary>
            /// Unlike Android's account picker, which lists the accounts already on the device,
            /// this screen lets the e-mail and name be typed in.
            /// </summary>
            public string Render() => string.Join(Environment.NewLine,
                "# Google",
                "Hesap seçin",
                $"[1] {(email == "" ? "E-posta" : email)}",
                $"[2] {(name == "" ? "Ad" : name)}",
                "[3] Devam",
                "[4] İptal");

            public string Touch(string verb, string target, string text)
            {
                var field = target.ToLowerInvariant() switch
                {
                    "1" or "e-posta" => 1,
                    "2" or "ad" => 2,
                    "3" or "devam" => 3,
                    "4" or "i̇ptal" or "iptal" or "İptal" => 4,
                    _ => string.Equals(target, email, StringComparison.CurrentCultureIgnoreCase) && email != "" ? 1
                        : string.Equals(target, name, StringComparison.CurrentCultureIgnoreCase) && name != "" ? 2 : 0
                };
                if (field == 0)
                    return $"? no element {target}";
                if (verb == "type" && field == 1)
                    email = text.Trim();
                else if (verb == "type" && field == 2)
                    name = text.Trim();
                else if (verb == "tap" && field >= 3)
                    phone.loop.Post(_ => Answer(field == 3 && email != ""), null);
                return null;
            }

            public void Answer(bool ok)
            {
                phone.chooser = null;
                var data = new Intent(request.Action);
                if (ok)
                    data.PutExtra(GoogleSignInApi.ExtraEmail, email).PutExtra(GoogleSignInApi.ExtraDisplayName, name);
                Instrumentation.SendResult(requester, 1, ok ? Result.Ok : Result.Canceled, data);
            }
        }
    }
}
