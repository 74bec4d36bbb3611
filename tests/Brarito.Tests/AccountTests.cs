/*
 * Drives the app as a person would, to check signing in, profile editing, border purchase, logout
 * and token rejection, then checks two UpdateManager rules and the entry renderer. Most tests
 * start the device program in its own process through AppRun, send it text commands and read back
 * the screen text. The others start a Phone in this process against a ServerApp so they can call
 * app code directly. Taps find a touchable by the bracketed number the screen prints beside it,
 * and results are checked on screen, in the server's store and in the local user.db3.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Brarito.Device;
using Brarito.Droid.Renderers;
using Brarito.Pattern.User.Models;
using Brarito.Server;
using Brarito.Shared;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Brarito.Tests
{
    /// <summary>
    /// The UI collection is defined with parallelization disabled, so these tests never run
    /// alongside others that share the process-wide Application, preferences and services.
    /// </summary>
    [Collection("UI")]
    public class AccountTests
    {
        // Seed: Ayşe (user 1) has title Otaku, avatar 1, border 1 (free) and one anime in each list.
        static AppRun Start() => new AppRun(beforeStart: r => r.SetPreference("IsFirstOpen", "False"));

        // The number of the first touchable whose line shows the text, on the topmost popup if one shows.
        static string N(string screen, string text) =>
            Regex.Matches(screen.Substring(Math.Max(0, screen.LastIndexOf("---- popup ----"))), @"\[(\d+)\] (.*)").First(m => m.Groups[2].Value.Contains(text)).Groups[1].Value;

        /// <summary>
        /// N reads the screen the last Do left, so a Tap must follow the Do that drew the page. A
        /// line "[7] (img_done)" makes Tap(run, "(img_done)") send "tap 7". N searches from the
        /// last popup marker, or from the start when LastIndexOf gives -1, and throws when no line
        /// matches.
        /// </summary>
        static string Tap(AppRun run, string text) => run.Do("tap " + N(run.Screen, text));

        /// <summary>
        /// The in-process phone is asked for a fresh screen on each lookup instead of keeping the
        /// last one.
        /// </summary>
        static string Tap(Phone phone, string text) => phone.Do("tap " + N(phone.Screen(), text));

        // The profile button, then the account chooser: the profile of that account shows.
        static string SignIn(Func<string, string> does)
        {
            // SignIn takes a command function, so it works with both AppRun.Do and Phone.Do.
            does("tap (img_profile)");
            // The chooser's e-mail field is expected to be touchable 1.
            does("type 1 ayse@example.com");
            // The screen after continuing is what callers treat as the profile page.
            return does("tap Devam");
        }

        static UserInfo StoredUser(AppRun run)
        {
            // The database is opened read-only on the run's own data folder. FirstOrDefault gives
            // null when no user row exists, which is what the signed-out tests assert.
            using var db = new SQLiteConnection(Path.Combine(run.DataDirectory, "user.db3"), SQLiteOpenFlags.ReadOnly);
            return db.Table<UserInfo>().FirstOrDefault();
        }

        // A phone in this process, signed in as Ayşe, on its profile page.
        Phone SignedInHere(ServerApp server)
        {
            // StartInProcess deletes any user an earlier in-process test left before it starts
            // this phone.
            var phone = AppRun.StartInProcess(server.Address);
            SignIn(phone.Do);
            return phone;
        }

        static T Wait<T>(Task<T> task)
        {
            // The main loop is pumped until the task completes or ten seconds pass, and only then
            // is Result read.
            MainLoop.Current.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(10));
            return task.Result;
        }

        #region Jobs

        [Fact]
        public void SigningInFromTheProfileButtonShowsTheProfileWithTheServersData()
        {
            using var run = Start();
            Assert.Contains("Hesap seçin", run.Do("tap (img_profile)"));
            run.Do("type 1 ayse@example.com");
            var profile = run.Do("tap Devam");

            // The profile is compared with the server's own record. About is stored compressed
            // there, so it is decompressed before the comparison. The three titles are the seeded
            // anime.
            var ayse = run.Server.Store.Users.Single(u => u.Email == "ayse@example.com");
            foreach (var text in new[] { ayse.Nickname, "Otaku", Store.Decompress(ayse.About), "Gökyüzü Muhafızları", "Okul Sonrası Kulübü", "Demir Şehir" })
                Assert.Contains(text, profile);
            // The local row holds the server's UserId, which later tests replace to reject the
            // user.
            Assert.Equal(ayse.UserId, StoredUser(run).UserId);
        }

        [Fact]
        public void TheSignInPromptStartsTheChooserAndSignsIn()
        {
            using var run = Start();
            run.Do("tap (anime_3)");
            Tap(run, "(img_more)");
            // Reporting asks for a Google account first when no user is signed in.
            Assert.Contains("Google ile giriş yapmak istiyor musun ?", run.Do("tap Rapor"));
            Assert.Contains("Hesap seçin", run.Do("tap Giriş Yap"));
            run.Do("type 1 zeynep@example.com");
            run.Do("tap Devam");
            Assert.Equal("zeynep@example.com", StoredUser(run).Email);
        }

        [Fact]
        public void CancellingTheChooserLeavesTheUserSignedOut()
        {
            using var run = Start();
            run.Do("tap (img_profile)");
            // Cancel answers the chooser without an e-mail, which counts as a failed sign-in: a
            // toast and no stored user.
            Assert.Contains("toast: Google hesabıyla giriş yapılamadı", run.Do("tap İptal"));
            Assert.Null(StoredUser(run));
            Assert.Contains("Hesap seçin", run.Do("tap (img_profile)"));
        }

        [Fact]
        public void AnEditedProfileIsSavedOnTheServerAndShownAfterARestart()
        {
            using var run = Start();
            SignIn(run.Do);
            run.Do("tap (img_settings)");
            // Each field is found by the value it shows now, which is the seeded nickname and
            // about text.
            run.Do("type " + N(run.Screen, "Ayşe Yıldız") + " Ayşe Yeni");
            run.Do("type " + N(run.Screen, "Anime ve çay") + " Yeni hakkımda");
            Tap(run, "(img_avatar)");
            Tap(run, "(avatar_3)");
            Tap(run, "(img_background)");
            Tap(run, "(anime_4)");
            Assert.Contains("Ayşe Yeni", Tap(run, "(img_done)"));

            var ayse = run.Server.Store.Users.Single(u => u.Email == "ayse@example.com");
            // The tuple checks all four saved values at once; avatar 3 and background 4 are the
            // ones tapped above.
            Assert.Equal(("Ayşe Yeni", "Yeni hakkımda", 3, 4), (ayse.Nickname, Store.Decompress(ayse.About), ayse.ImageId, ayse.BackgroundId));
            // Restart keeps the data folder, so the profile after it comes from what the app
            // stored.
            run.Restart();
            var profile = run.Do("tap (img_profile)");
            Assert.Contains("Ayşe Yeni", profile);
            Assert.Contains("Yeni hakkımda", profile);
        }

        [Fact]
        public void TheAccountWarningIsHiddenForGood()
        {
            using var run = Start();
            SignIn(run.Do);
            Assert.Contains("Tekrar gösterme", run.Do("tap (img_settings)"));
            Assert.DoesNotContain("Tekrar gösterme", run.Do("tap Tekrar gösterme"));
            // GetPreference reads the run's data folder, where the app keeps this flag.
            Assert.Equal("False", run.GetPreference("IsShowWarning"));
        }

        [Fact]
        public void ATooShortNicknameIsRefused()
        {
            using var run = Start();
            SignIn(run.Do);
            run.Do("tap (img_settings)");
            run.Do("type " + N(run.Screen, "Ayşe Yıldız") + " Ay");
            Assert.Contains("Görünen ad çok kısa", Tap(run, "(img_done)"));
            // The server still holds the old nickname, so the refused name never reached it.
            Assert.Equal("Ayşe Yıldız", run.Server.Store.Users.Single(u => u.Email == "ayse@example.com").Nickname);
        }

        [Fact]
        public void ALockedBorderStaysLocked()
        {
            using var run = Start();
            // A border the catalogue no longer has: the user has none, and the picker still opens.
            run.Server.Store.Users.Single(u => u.Email == "ayse@example.com").BorderId = 99;
            SignIn(run.Do);
            run.Do("tap (img_settings)");
            Tap(run, "(img_border)");
            Assert.Contains("Satın alma işlemi başarısız.", Tap(run, "(border_sade)"));
            var popup = run.Do("tap Tamam");
            // The lock icon must follow the Sade line directly, with only whitespace between them.
            Assert.Matches(@"\(border_sade\)\s+Sade\s+\(img_lock_outline\)", popup);
            Assert.DoesNotContain("(img_done)", run.Do("back"));
        }

        [Fact]
        public void ATestSetPurchaseUnlocksTheBorder()
        {
            using var server = ServerApp.Start();
            // CrossInAppBilling.Current is process-wide, so the previous store is kept here and
            // restored in finally.
            var unpaid = CrossInAppBilling.Current;
            CrossInAppBilling.Current = new PayingStore();
            try
            {
                using var phone = SignedInHere(server);
                Tap(phone, "(img_settings)");
                Tap(phone, "(img_border)");
                Assert.Contains("Teşekkürler.. Satın alma işlemi başarılı.", Tap(phone, "(border_sade)"));
                // Only the text between the Sade and Görkemli entries is searched, so locks on
                // other borders don't count.
                Assert.DoesNotContain("img_lock_outline", phone.Do("tap Tamam").Split("(border_gorkemli)")[0].Split("(border_sade)")[1]);
                Tap(phone, "(border_sade)");
                Tap(phone, "(img_done)");
                // The test expects the server to keep 2 as the bought border's id.
                Assert.Equal(2, server.Store.Users.Single(u => u.Email == "ayse@example.com").BorderId);
            }
            finally
            {
                CrossInAppBilling.Current = unpaid;
            }
        }

        [Fact]
        public void LogoutClearsTheUser()
        {
            using var run = Start();
            SignIn(run.Do);
            Assert.Contains("Hesaptan çıkmak istiyor musun ?", Tap(run, "(img_logout)"));
            Assert.Contains("Öne çıkanlar", run.Do("tap Hesaptan çık"));
            Assert.Null(StoredUser(run));
            Assert.Contains("Hesap seçin", run.Do("tap (img_profile)"));
        }

        [Fact]
        public void ATokenTheServerRejectsSignsTheUserOut()
        {
            using var run = Start();
            SignIn(run.Do);
            // A fresh token replaces the stored UserId on the server, so the next start shows the
            // security warning and deletes the local user.
            run.Server.Store.Users.Single(u => u.Email == "ayse@example.com").UserId = Store.NewToken();
            Assert.Contains("Güvenlik uyarısı", run.Restart());
            Assert.Null(StoredUser(run));
        }

        #endregion

        #region Rules

        [Fact]
        public void CheckUserdataKeepsLocalDataOnNothingAndOnARowWithoutAnId()
        {
            using var server = ServerApp.Start();
            using var phone = SignedInHere(server);
            var info = DatabaseManager.CurrentUser.GetUserInfo();
            info.Nickname = "Yerel";
            DatabaseManager.CurrentUser.UpdateUserInfo(info);
            // A row that holds nothing new gives "Nothing" and leaves the local edit in place.
            Assert.Equal("Nothing", Wait(UpdateManager.CheckUserdata()));
            Assert.Equal("Yerel", DatabaseManager.CurrentUser.GetUserInfo().Nickname);

            var ayse = server.Store.Users.Single(u => u.Email == "ayse@example.com");
            (ayse.Id, ayse.Nickname, ayse.UpdateTime) = (0, "Sunucu", "01.01.2030 00:00:00");
            Wait(UpdateManager.CheckUserdata());
            Assert.Equal("Yerel", DatabaseManager.CurrentUser.GetUserInfo().Nickname);

            // With an Id again, the same later row replaces the local nickname.
            ayse.Id = 1;
            Wait(UpdateManager.CheckUserdata());
            Assert.Equal("Sunucu", DatabaseManager.CurrentUser.GetUserInfo().Nickname);
        }

        [Fact]
        public void UpdateUserdataSendsNothingWithoutAUserOrAServerTime()
        {
            using var server = ServerApp.Start();
            using var phone = SignedInHere(server);
            using var recorder = new RecordingServer();
            // The app's server address now points at the recorder, so every request it makes is
            // logged.
            Preferences.Set("ServerAddress", recorder.Address);
            var change = new ListDictionary { { "Nickname", "Yeni" } };

            // A server time of "0" makes the update return "" without sending the change.
            recorder.ServerTime = "0";
            Assert.Equal("", Wait(UpdateManager.UpdateUserdata(change)));
            recorder.ServerTime = DateTime.Now.Ticks.ToString();
            // With a valid time but no local user, the update also returns "".
            DatabaseManager.CurrentUser.DeleteAll();
            Assert.Equal("", Wait(UpdateManager.UpdateUserdata(change)));

            // Only the two time checks arrived, so neither case sent the change.
            Assert.Equal(new[] { "ServerTime", "ServerTime" }, recorder.Requests);
        }

        // The Entry inside CustomEntry, on the user settings page.
        [Fact]
        public void TheEntrysNativeBackgroundIsCleared()
        {
            using var server = ServerApp.Start();
            using var phone = SignedInHere(server);
            Tap(phone, "(img_settings)");
            // The Entry showing the seeded nickname is looked up, and its Android renderer gives
            // the native control.
            var renderer = (CustomEntryRenderer_Droid)Xamarin.Forms.Platform.Android.Platform.GetRenderer((Entry)Screen.Find("Ayşe Yıldız"));
            Assert.Equal(Android.Graphics.Color.Transparent, ((ColorDrawable)renderer.Control.Background).Color);
        }

        #endregion

        // A server that answers ServerTime with the time it is given and notes the name of every request.
        sealed class RecordingServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();

            public RecordingServer()
            {
                // The port is free when it is chosen, and it becomes the listener's only prefix.
                Address = AppRun.ClosedAddress();
                listener.Prefixes.Add(Address);
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        // Requests are handled one at a time on a thread-pool thread until the
                        // listener stops.
                        var context = await listener.GetContextAsync();
                        var name = context.Request.Url.AbsolutePath.Trim('/');
                        // Requests is locked because this loop adds to it from another thread.
                        lock (Requests)
                            Requests.Add(name);
                        using var writer = new StreamWriter(context.Response.OutputStream);
                        // Disposing the writer also closes the response stream, which ends the
                        // response.
                        writer.Write(name == "ServerTime" ? ServerTime : "Success");
                    }
                });
            }

            public string Address { get; }
            public string ServerTime { get; set; }
            public List<string> Requests { get; } = new List<string>();

            /// <summary>
            /// Closing the listener ends IsListening, and the pending GetContextAsync faults, which
            /// stops the loop.
            /// </summary>
            public void Dispose() => listener.Close();
        }
    }
}
