/*
 * Exercises the pages behind the menu and the home rows: user lists, full rows, last watched,
 * downloads, search and categories, settings, about, subscription and notifications. Home starts
 * an app past the first-open popup and lets a test add setup of its own; SignIn and Open tap
 * labels directly rather than element numbers. Assertions read the screen text, and where an
 * effect must outlive the screen they check the server Store, files in the app's data directory or
 * its client.db3. Two tests run the phone in this process to reach a view model and the local
 * database, or to replace the in-app billing store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Brarito.Device;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Server;
using Brarito.Shared;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Brarito.Tests
{
    [Collection("UI")]
    public class ListsTests
    {
        /// <summary>
        /// The first-open flag is set before the test's own setup runs, so that setup may still
        /// change it.
        /// </summary>
        static AppRun Home(Action<AppRun> beforeStart = null) =>
            new AppRun(beforeStart: r => { r.SetPreference("IsFirstOpen", "False"); beforeStart?.Invoke(r); });

        static void SignIn(AppRun run)
        {
            run.Do("tap (img_profile)");
            run.Do("type 1 ayse@example.com");
            run.Do("type 2 Ayşe");
            run.Do("tap Devam");
            run.Do("back");
        }

        static string Open(AppRun run, string menuItem)
        {
            run.Do("tap (img_menu)");
            return run.Do("tap " + menuItem);
        }

        /// <summary>
        /// Folds the ordinal positions into a running value that must grow; any position not above
        /// the last, including -1 for a missing text, turns it into int.MaxValue, which no later
        /// index passes. Positions 5, 20, 12 give 5, 20, MaxValue and fail, with the screen as the
        /// message.
        /// </summary>
        static void InOrder(string screen, params string[] texts) =>
            Assert.True(texts.Select(t => screen.IndexOf(t, StringComparison.Ordinal)).Aggregate(-1, (last, i) => i > last ? i : int.MaxValue) < int.MaxValue, screen);

        [Fact]
        public void EveryMenuItemReachesItsPage()
        {
            using var run = Home();
            // Each pair is a menu label and a text its page shows; back must return to home every
            // time.
            foreach (var (item, seen) in new[] { ("Favoriler", "Favoriler"), ("İzlenenler", "İzlenenler"), ("İzlenecekler", "İzlenecekler"),
                ("İndirilenler", "İndirilenler"), ("Ayarlar", "Tema ayarları"), ("Abonelik", "tekliflerimizi"), ("Hakkında", "Brarito hakkında") })
            {
                Assert.Contains(seen, Open(run, item));
                Assert.Contains("Öne çıkanlar", run.Do("back"));
            }
        }

        [Fact]
        public void TheUsersListsShowWhatTheServerKeepsForThem()
        {
            using var run = Home();
            // Signed out the favourites list is empty; after signing in each list shows what the
            // server keeps for the account.
            Assert.Contains("Herhangi bir içerik bulunamadı!", Open(run, "Favoriler"));
            run.Do("back");

            SignIn(run);
            Assert.Contains("Gökyüzü Muhafızları", Open(run, "Favoriler"));
            run.Do("back");
            Assert.Contains("Okul Sonrası Kulübü", Open(run, "İzlenenler"));
            run.Do("back");
            var screen = Open(run, "İzlenecekler");
            Assert.Contains("Demir Şehir", screen);
            Assert.DoesNotContain("Gökyüzü Muhafızları", screen);
        }

        // Newest episode first; popular anime by their rank, highest first.
        [Fact]
        public void HomeRowsOpenInFullInTheirOrder()
        {
            using var run = Home();
            // The first forward arrow on home belongs to the new-episodes row.
            run.Do("tap (img_forward)");
            InOrder(run.Screen, "Yeni eklenen bölümler", "Okul Sonrası Kulübü", "Gökyüzü Muhafızları");
            var home = run.Do("back");

            // The "›" of the popular row.
            run.Do("tap " + Regex.Match(home.Substring(home.IndexOf("Popüler olanlar")), @"\[(\d+)\] \(img_forward\)").Groups[1].Value);
            InOrder(run.Screen, "Popüler olanlar", "Demir Şehir", "Gökyüzü Muhafızları", "Okul Sonrası Kulübü");
            Assert.Contains("Aksiyon, Dram", run.Screen);
            // A title in the full list opens its anime page with the episode list.
            Assert.Contains("Demir Şehir", run.Do("tap Demir Şehir"));
            Assert.Contains("1. Bölüm", run.Screen);
        }

        [Fact]
        public void LastWatchedIsNewestFirstAndItsDeletesReachTheServer()
        {
            using var run = Home();
            SignIn(run);
            // An episode played from home, then episode 1 played from an anime page: the later one
            // must lead the list.
            run.Do("tap 1. Sezon 2. Bölüm");
            run.Do("back");
            run.Do("tap Gökyüzü Muhafızları");
            run.Do("tap 1. Bölüm");
            run.Do("back");
            run.Do("back");

            // With a history present, the first forward arrow opens the last-watched list.
            var screen = run.Do("tap (img_forward)");
            InOrder(screen, "Son izlediklerim", "Gökyüzü Muhafızları", "Okul Sonrası Kulübü");
            // The trash icon on the first entry removes the latest title; Sil confirms.
            run.Do("tap (img_trash)");
            Assert.DoesNotContain("Gökyüzü Muhafızları", run.Do("tap Sil"));
            run.Do("back");
            // The wait gives the delete time to reach the server before its copy is read.
            run.Do("wait 1");
            // The server's stored string must still hold the remaining entry and no longer the
            // removed one.
            var kept = run.Server.Store.Users.Find(u => u.Email == "ayse@example.com").LastWatcheds;
            Assert.Contains("202", kept);
            Assert.DoesNotContain("101", kept);

            // Titles watched on other pages while the list waits behind them come back newest first.
            using var phone = AppRun.StartInProcess();
            // Inserts straight into the local database, with the id used as both the anime and the
            // episode id.
            static void Watch(int id) => DatabaseManager.CurrentUser.InsertLastWatched(new LayoutCombine(id, id, "Anime " + id, "Bölüm", "image"));
            Watch(6);
            var lists = new ListsPageViewModel { Query = "Son izlediklerim" };
            MainLoop.Current.RunUntil(() => lists.Items != null, TimeSpan.FromSeconds(10));
            Watch(7);
            Watch(8);
            // OnAppearing reloads, so the two titles inserted while the list was loaded join it:
            // 8, 7, 6.
            lists.OnAppearing();
            Assert.Equal(new[] { 8, 7, 6 }, lists.Items.Take(3).Select(t => t.MainId));
        }

        [Fact]
        public void DownloadsPlayOfflineAndTheirDeletesRemoveRowAndFile()
        {
            using var run = Home();
            run.Do("tap Gökyüzü Muhafızları");
            foreach (var episode in new[] { 5, 7, 11 })
            {
                // Each episode number starts a download; the dialog shows İndirildi within a
                // second and Gizle hides it.
                run.Do("tap " + episode);
                Assert.Contains("İndirildi", run.Do("wait 1"));
                run.Do("tap Gizle");
            }
            run.Do("back");
            var folder = Path.Combine(run.DataDirectory, "downloads", "1");
            // The three downloads land as three files in downloads/1 under the data directory.
            Assert.Equal(3, Directory.GetFiles(folder).Length);

            Open(run, "İndirilenler");
            // A downloaded episode opens the player, shown by its pause control.
            Assert.Contains("Duraklat", run.Do("tap 2. Bölüm"));
            run.Do("back");
            run.Do("tap (img_trash)");
            run.Do("tap Sil");
            // A single trash removes one row and its file, leaving 2.
            Assert.Equal(2, Directory.GetFiles(folder).Length);

            run.Do("tap (img_trash_all)");
            // Deleting all empties both the list and the folder.
            Assert.Contains("Herhangi bir içerik bulunamadı!", run.Do("tap Tümünü sil"));
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void SearchByTextAndByCategories()
        {
            using var run = Home();
            run.Do("tap (img_search)");
            // Results follow the text typed into field 2.
            var screen = run.Do("type 2 KULÜP");
            Assert.Contains("Okul Sonrası Kulübü", screen);
            Assert.DoesNotContain("Demir Şehir", screen);
            Assert.Contains("İlk Toplantı", run.Do("tap Okul Sonrası Kulübü"));
            run.Do("back");

            // The title of the anime found here does not contain the query, so the search reaches
            // beyond titles.
            screen = run.Do("type 2 pilot");
            Assert.Contains("Gökyüzü Muhafızları", screen);
            Assert.DoesNotContain("Okul Sonrası Kulübü", screen);
        }

        // A category narrows the list; a second one narrows it to the anime that have both.
        [Fact]
        public void ChosenCategoriesMustAllMatch()
        {
            using var run = Home();
            run.Do("tap (img_search)");
            run.Do("tap (img_search_manage)");
            run.Do("tap Aksiyon");
            var screen = run.Do("tap Uygula");
            // One category gives two results, the count drawn with them.
            Assert.Contains("2 sonuç", screen);
            Assert.Contains("Demir Şehir", screen);

            run.Do("tap (img_search_manage)");
            run.Do("tap Aksiyon");
            run.Do("tap Fantastik");
            screen = run.Do("tap Uygula");
            // The chosen categories are listed joined by a comma, and only the one anime having
            // both is left.
            Assert.Contains("Aksiyon, Fantastik", screen);
            Assert.Contains("1 sonuç", screen);
            Assert.DoesNotContain("Demir Şehir", screen);

            // img_cancel drops the filter and the full list returns.
            Assert.Contains("Okul Sonrası Kulübü", run.Do("tap (img_cancel)"));
        }

        [Fact]
        public void SettingsSurviveARestartAndTheThemeReachesTheBars()
        {
            using var run = Home();
            Assert.Contains("bar #14131D", Open(run, "Ayarlar"));
            // The light theme turns the bar white at once.
            Assert.Contains("bar #FFFFFF", run.Do("tap Açık tema"));
            foreach (var setting in new[] { "Tüm yeni bölümleri bildir", "Sonraki bölümü otomatik oynat", "Tam ekran başlat",
                "İzlenen bölümleri otomatik işaretle", "Kaldığım yerden devam etmeyi sor", "Hassas içerik uyarısını göster" })
                run.Do("tap " + setting);
            run.Do("type <100> 40");

            Assert.Contains("bar #FFFFFF", run.Restart());
            var screen = Open(run, "Ayarlar");
            // After the restart, the nine checkboxes on the settings page read in screen order.
            Assert.Equal("☑☐☑☐☑☑☐☐☐", string.Concat(screen.Where(c => c == '☑' || c == '☐')));
            Assert.Contains("Ses seviyesi : 40", screen);
            // The notify-all switch is also stored as a preference.
            Assert.Equal("True", run.GetPreference("IsNotifyAll"));
        }

        [Fact]
        public void AboutShowsThePrivacyTextAndLeadsToSettings()
        {
            using var run = Home();
            Open(run, "Hakkında");
            // Element 3 opens the privacy text and Tamam closes it; element 2 leads to the
            // settings page.
            Assert.Contains("Gizlilik Sözleşmesi", run.Do("tap 3"));
            Assert.DoesNotContain("Gizlilik Sözleşmesi", run.Do("tap Tamam"));
            Assert.Contains("Tema ayarları", run.Do("tap 2"));
        }

        [Fact]
        public void WithoutPaymentTheSubscriptionFails()
        {
            using var run = Home();
            Open(run, "Abonelik");
            run.Do("tap tekliflerimizi");
            // With the default store no payment goes through, so the purchase fails and no status
            // is shown.
            var screen = run.Do("tap Aylık Abonelik (9,99 ₺)");
            Assert.Contains("İşlem Başarısız", screen);
            Assert.DoesNotContain("Abonelik durumu", screen);
        }

        // The purchase is set through the test's own store, so the phone runs in this process.
        [Fact]
        public void APaidSubscriptionIsShown()
        {
            using var server = ServerApp.Start();
            var store = CrossInAppBilling.Current;
            // The app reads the billing store from CrossInAppBilling.Current, so a replacement set
            // here reaches the in-process phone.
            CrossInAppBilling.Current = new PayingStore();
            try
            {
                using var phone = AppRun.StartInProcess(server.Address, () => Preferences.Set("IsFirstOpen", "False"));
                phone.Do("tap (img_menu)");
                Assert.DoesNotContain("Abonelik durumu", phone.Do("tap Abonelik"));
                phone.Do("tap tekliflerimizi");
                var screen = phone.Do("tap 3 Aylık Abonelik (27,99 ₺)");
                Assert.Contains("İşlem Başarılı", screen);
                Assert.Contains("Abonelik durumu", screen);
                Assert.Contains("3 aylık abonelik", screen);
            }
            finally
            {
                // Restored even when an assertion fails, so later tests get the original store.
                CrossInAppBilling.Current = store;
            }
        }

        static int Unseen(AppRun run)
        {
            // Opened read-only, it counts the notifications not yet marked shown.
            using var db = new SQLiteConnection(Path.Combine(run.DataDirectory, "client.db3"), SQLiteOpenFlags.ReadOnly);
            return db.ExecuteScalar<int>("select count(*) from Notification where IsShowed = 0");
        }

        [Fact]
        public void TheBellListsNewEpisodesAndOpeningItClearsTheBadge()
        {
            using var run = Home(r => r.SetPreference("IsNotifyAll", "True"));
            // With notify-all on, the two new episodes make two unseen notifications.
            Assert.Equal(2, Unseen(run));
            var screen = run.Do("tap (img_notification)");
            Assert.Contains("2. Sezon 2. Bölüm eklendi", screen);
            Assert.Contains("1. Sezon 2. Bölüm eklendi", screen);
            // Opening the bell marks them all shown; tapping one plays its episode.
            Assert.Equal(0, Unseen(run));
            Assert.Contains("Duraklat", run.Do("tap 2. Sezon 2. Bölüm eklendi"));
        }

        // Favourites only: a new episode of a favourite notifies, one of another anime does not.
        [Fact]
        public void WithoutNotifyAllOnlyFavouritesNotify()
        {
            using var run = Home();
            SignIn(run);
            // Holds the store's Sync lock while rows are added and Version is raised, so both
            // changes are made together.
            lock (run.Server.Store.Sync)
            {
                var rows = (JArray)run.Server.Store.Global["CombineList"];
                foreach (var (mainId, title) in new[] { (1, "Gökyüzü Muhafızları"), (2, "Okul Sonrası Kulübü") })
                    rows.Add(JObject.FromObject(new { MainId = mainId, EpisodeId = mainId * 100 + 9, Title = title, SubTitle = "3. Sezon 1. Bölüm", Image = $"/images/anime_{mainId}.png", DataType = 1, LayoutId = 0, Order = 0, Date = "05.06.2024 20:00:00" }));
                run.Server.Store.Version++;
            }
            // The restart sees the raised Version and fetches the new rows.
            run.Restart();

            var screen = run.Do("tap (img_notification)");
            // Only the favourite's new episode notifies; the other title is missing from the bell.
            Assert.Contains("3. Sezon 1. Bölüm eklendi", screen);
            Assert.DoesNotContain("Okul Sonrası Kulübü", screen);
        }
    }
}
