/*
 * Runs the app's startup sequence when the loading page's view model is built. It gets or creates
 * a database password kept in secure storage, opens the user and client databases with it, fills
 * in missing preference flags and forces the dark theme. It then runs the global initialization.
 * On success it restores subscription state, checks user data and replaces the main page with the
 * shell; on failure it shows a popup offering a retry or a store download, with termination as the
 * other choice. The steps run as async void chains, so the constructor returns before any of them
 * finish.
 */
using Brarito.Pattern.Client.Popups;
using Brarito.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Brarito.Pattern.Client.ViewModels
{
    public class LoadingPageViewModel
    {
        public LoadingPageViewModel()
        {
            InitPreferences();
        }
        public async void InitPreferences()
        {
            string isAutoMark, isAskContinue, isSensitive, isShowWarning, isFirstOpen;

            // The password is read first because both databases need it. A ten-character random
            // one is made only when none is stored, so later launches reuse the same key for the
            // existing data.
            string password = await SecureStorage.GetAsync("DbPassword");
            if (ExtensionManager.IsNull(password))
            {
                password = SharedManager.RandomString(10);
                await SecureStorage.SetAsync("DbPassword", password);
            }

            DatabaseManager.CurrentUser.Init(password);
            DatabaseManager.CurrentClient.Init(password);

            isAutoMark = PreferenceManager.GetPreference("IsAutoMark");
            isAskContinue = PreferenceManager.GetPreference("IsAskContinue");
            isSensitive = PreferenceManager.GetPreference("IsSensitive");
            isShowWarning = PreferenceManager.GetPreference("IsShowWarning");
            isFirstOpen = PreferenceManager.GetPreference("IsFirstOpen");

            // Each flag with no stored value is saved as the string "True", so a first launch
            // turns every option on while choices already stored stay as they are.
            if (ExtensionManager.IsNull(isAutoMark)) PreferenceManager.SetPreference("IsAutoMark", true.ToString());
            if (ExtensionManager.IsNull(isAskContinue)) PreferenceManager.SetPreference("IsAskContinue", true.ToString());
            if (ExtensionManager.IsNull(isSensitive)) PreferenceManager.SetPreference("IsSensitive", true.ToString());
            if (ExtensionManager.IsNull(isShowWarning)) PreferenceManager.SetPreference("IsShowWarning", true.ToString());
            if (ExtensionManager.IsNull(isFirstOpen)) PreferenceManager.SetPreference("IsFirstOpen", true.ToString());

            Xamarin.Forms.Application.Current.UserAppTheme = Xamarin.Forms.OSAppTheme.Dark;

            InitializeApplication();
        }
        private async void InitializeApplication()
        {
            await Task.Delay(100);
            InitializeManager.InitResultType initResultType = await InitializeManager.InitializeAll();
            // Notfound proceeds like Success, and Offline proceeds too but skips the purchase
            // lookup. A result not handled by any branch below leaves the loading page as it is.
            if (initResultType == InitializeManager.InitResultType.Success || initResultType == InitializeManager.InitResultType.Offline || initResultType == InitializeManager.InitResultType.Notfound)
            {
                if (initResultType != InitializeManager.InitResultType.Offline)
                {
                    var purchases = await PagePropertyManager.BillingManager.GetPurchase(BillingManager.BillingType.Subscription);
                    if (!ExtensionManager.IsNull(purchases))
                    {
                        // Only the first returned purchase updates the subscription state.
                        PagePropertyManager.BillingManager.UpdateSubscriptionState(purchases.FirstOrDefault());
                    }
                }


                await UpdateManager.CheckUserdata();

                PagePropertyManager.MainPageViewModel = new MainPageViewModel();
                ThemeManager.LoadTheme(true);

                // The page swap is posted to the main thread because this method may resume on
                // another thread after its awaits.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage = new AppShell();
                });
            }
            else if (initResultType == InitializeManager.InitResultType.Failed)
            {
                MessagePopup messagePopup = new MessagePopup("Bağlantı hatası", "Sunucu bağlantısı kurulamadı. Tekrar denemek istiyor musun ?", true, false, false, "Tekrar dene", "img_restart", "Ayrıl", "img_cancel");
                messagePopup.DialogClosed += (isApply) =>
                {
                    if (isApply)
                    {
                        // Retrying re-runs the whole method, including the delay and
                        // initialization, as often as the user accepts.
                        InitializeApplication();
                    }
                    else
                    {
                        NativeManager.Terminate();
                    }
                };
                NavigationManager.PopupNavigate(messagePopup);
            }
            else if (initResultType == InitializeManager.InitResultType.Version)
            {
                MessagePopup messagePopup = new MessagePopup("Sürüm uyumsuzluğu", "Uygulamanın bu sürümü artık kullanılamıyor. Lütfen yeni sürümü edinin.", true, false, false, "İndir", "img_download", "Ayrıl", "img_cancel");
                messagePopup.DialogClosed += async (isApply) =>
                {
                    if (isApply)
                    {
                        // The empty catch lets a failure to open the store page still reach
                        // termination.
                        try
                        {
                            await Xamarin.Essentials.Browser.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.app.brarito"), BrowserLaunchMode.External);
                        }
                        catch { }
                        NativeManager.Terminate();
                    }
                    else
                    {
                        NativeManager.Terminate();
                    }
                };
                NavigationManager.PopupNavigate(messagePopup);
            }
        }
    }
}
