/*
 * Checks the home page and start-up: the server's catalogue is drawn, taps lead to an anime page,
 * the player and full lists, the first-open popup and chosen theme last across restarts, and
 * start-up chooses between a fresh catalogue, the stored one and a refusal. Most tests drive an
 * AppRun by text commands and compare the screen with the server Store's Global JSON; some open
 * the app's client.db3 with SQLite to read or change what it kept. Find locates an element by its
 * image after a row heading, so taps never rely on fixed numbers. NotFirstOpen, passed as
 * beforeStart, keeps the welcome popup away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Graphics.Drawables;
using Brarito.Custom.Controls;
using Brarito.Device;
using Brarito.Droid.Renderers;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Rg.Plugins.Popup.Services;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Brarito.Tests
{
    [Collection("UI")]
    public class HomeTests
    {
        #region Jobs

        [Fact]
        public void HomeShowsTheCarouselAndTheRowsOfTheServersCatalogue()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            var global = run.Server.Store.Global;
            // Every carousel and row title from the server must be drawn; row headings are matched
            // as whole lines by the newlines around them.
            foreach (var title in global["CarouselList"].Concat(global["CombineList"]).Select(t => (string)t["Title"]))
                Assert.Contains(title, run.Screen);
            foreach (var row in new[] { "Yeni eklenen bölümler", "En son eklenenler", "Popüler olanlar", "Senin için öneriler" })
                Assert.Contains("\n" + row + "\n", run.Screen);
        }

        [Fact]
        public void PullToRefreshInitialisesAgain()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // Changing a title and raising Version marks the catalogue as changed, so the refresh
            // gesture must fetch and draw the new title.
            run.Server.Store.Global["CarouselList"][0]["Title"] = "Yaz Festivali";
            run.Server.Store.Version++;
            Assert.Contains("Yaz Festivali", run.Do("refresh"));
        }

        [Fact]
        public void HomeItemsOpenTheAnimeThePlayerAndTheFullList()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            var carousel = run.Server.Store.Global["CarouselList"][0];
            // A carousel item's LayoutId is the Id of the anime whose description the opened page
            // must show.
            Assert.Contains(Description(run, a => (int)a["Id"] == (int)carousel["LayoutId"]), run.Do("tap " + carousel["Description"]));

            var tile = Find(run.Do("back"), "anime_", "Popüler olanlar");
            // The opened page must show the description of the anime whose title is drawn under
            // the popular row's first tile.
            Assert.Contains(Description(run, a => (string)a["Title"] == tile.Text), run.Do("tap " + tile.Number));

            var episode = Find(run.Do("back"), "anime_", "Yeni eklenen bölümler");
            var player = run.Do("tap " + episode.Number);
            // Öne çıkanlar is a home heading, so its absence shows the player replaced the home
            // page.
            Assert.DoesNotContain("Öne çıkanlar", player);
            Assert.Contains(episode.Text, player);

            // The fifth row: what was played.
            Assert.Contains("\nSon izlediklerim\n", run.Do("back"));
            // The forward arrow after the popular heading opens that row's full list.
            var list = run.Do("tap " + Find(run.Screen, "img_forward", "Popüler olanlar").Number);
            Assert.DoesNotContain("Öne çıkanlar", list);
            Assert.Contains("Popüler olanlar", list);
        }

        [Fact]
        public void BottomBarOpensTheMenuSearchNotificationsAndSignIn()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            Assert.Contains("---- menu ----", run.Do("tap " + Find(run.Screen, "img_menu").Number));
            Assert.Contains("Anime ara", run.Do("tap " + Find(run.Do("back"), "img_search").Number));
            Assert.Contains("Bildirimler", run.Do("tap " + Find(run.Do("back"), "img_notification").Number));
            Assert.Contains("Hesap seçin", run.Do("tap " + Find(run.Do("back"), "img_profile").Number));
        }

        [Fact]
        public void FirstOpenPopupSwitchesTheThemeAndIsGoneForGood()
        {
            using var run = new AppRun();
            // Without NotFirstOpen the welcome popup comes up, and back does not dismiss it.
            Assert.Contains("Merhaba", run.Do("back"));
            // The bar line gives the status bar colour: #14131D for the dark theme, #FFFFFF once
            // img_day is tapped.
            Assert.Contains("bar #14131D", run.Screen);
            Assert.Contains("bar #FFFFFF", run.Do("tap " + Find(run.Screen, "img_day").Number));
            Assert.Contains("bar #14131D", run.Do("tap " + Find(run.Screen, "img_night").Number));
            run.Do("tap " + Find(run.Screen, "img_day").Number);
            // img_forward closes the popup, and the light theme chosen last is the one kept.
            Assert.DoesNotContain("Merhaba", run.Do("tap " + Find(run.Screen, "img_forward").Number));

            // LoadTheme brings the stored light theme back to the bar.
            var again = run.Restart();
            Assert.DoesNotContain("Merhaba", again);
            Assert.Contains("bar #FFFFFF", again);
        }

        [Fact]
        public void BackOnHomeWarnsOnceThenExits()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // The first back only shows a toast; the second ends the app.
            Assert.Contains("toast: Çıkmak için tekrar dokun", run.Do("back"));
            Assert.False(run.Terminated);
            run.Do("back");
            Assert.True(run.Terminated);
        }

        [Fact]
        public void SecondStartWithTheCatalogueUnchangedShowsTheHomePage()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            Assert.Contains((string)run.Server.Store.Global["CarouselList"][0]["Title"], run.Restart());
        }

        [Fact]
        public void AnOlderAppThanTheServersMinimumIsStopped()
        {
            // A server minimum above the app's own version shows the mismatch screen instead of
            // home.
            using var run = new AppRun(beforeStart: r => r.Server.Store.MinimumAppVersion = "2.0");
            Assert.Contains("Sürüm uyumsuzluğu", run.Screen);
            Assert.DoesNotContain("Öne çıkanlar", run.Screen);
        }

        #endregion

        #region Rules

        // Notfound and Version are the jobs above; Failed with nothing stored is StartTests'.
        [Fact]
        public void InitializeAllStoresTheCatalogueAndOtherwiseKeepsTheStoredOne()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            using (var db = new SQLiteConnection(Path.Combine(run.DataDirectory, "client.db3")))
                Assert.Equal(run.Server.Store.Version, db.Table<Current>().Single().Version);

            // An unreadable catalogue is Failed, even with one stored.
            run.Server.Store.Version++;
            // Raising Version forces a new download, and the AnimeList replaced by a plain string
            // cannot be read, so start ends at the connection error.
            run.Server.Store.Global["AnimeList"] = "unreadable";
            Assert.Contains("Bağlantı hatası", run.Restart());

            // Offline: no network takes the branch of no server (the phone's loopback always counts as network).
            run.SetPreference("ServerAddress", AppRun.ClosedAddress());
            // With the server address pointing at a closed port, start falls back to the stored
            // catalogue and home draws it.
            Assert.Contains((string)run.Server.Store.Global["CarouselList"][0]["Title"], run.Restart());
        }

        [Fact]
        public void SuggestionsAreRenewedOnlyAfterThreeDays()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // A date three days less one hour old survives a restart; one three days and one hour
            // old is replaced, so the cutoff lies between the two.
            var lately = SuggestionDate(run, DateTime.Now.AddDays(-3).AddHours(1));
            run.Restart();
            Assert.Equal(lately, SuggestionDate(run));

            var longAgo = SuggestionDate(run, DateTime.Now.AddDays(-3).AddHours(-1));
            run.Restart();
            Assert.NotEqual(longAgo, SuggestionDate(run));
        }

        [Fact]
        public void AnEpisodeTheServerNoLongerHasIsNotPlayed()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // Episode ids of every CombineList item with DataType 1; removing them from the
            // server's contents leaves the new-episode tiles pointing at nothing.
            var episodes = run.Server.Store.Global["CombineList"].Where(t => (int)t["DataType"] == 1).Select(t => (int)t["EpisodeId"]).ToList();
            run.Server.Store.Contents.RemoveAll(c => episodes.Contains(c.Id));
            Assert.Contains("Bölüm bulunamadı", run.Do("tap " + Find(run.Screen, "anime_", "Yeni eklenen bölümler").Number));
        }

        [Fact]
        public void CustomFrameRendererGivesTheDrawableTheFourCornersClockwise()
        {
            using var phone = AppRun.StartInProcess();
            phone.Screen();
            // Looks through the popups and the main page for the first CustomFrame, walking
            // logical children.
            var frame = PopupNavigation.Instance.PopupStack.Append<Element>(Application.Current.MainPage).SelectMany(Tree).OfType<CustomFrame>().First();
            var drawable = (GradientDrawable)((CustomFrameRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(frame)).Background;

            // Before any change the drawable follows the frame's own corners.
            Assert.Equal(Clockwise(frame.CornerRadius), drawable.CornerRadii);
            frame.CornerRadius = new CornerRadius(1, 2, 3, 4);
            // CornerRadius(1, 2, 3, 4) is top-left 1, top-right 2, bottom-left 3, bottom-right 4;
            // the drawable takes x,y pairs clockwise from the top-left, so 1,1,2,2,4,4,3,3, each
            // scaled by the device's factor.
            Assert.Equal(new[] { 1, 1, 2, 2, 4, 4, 3, 3 }.Select(r => r * (float)Xamarin.Forms.Device.Info.ScalingFactor), drawable.CornerRadii);
        }

        #endregion

        static void NotFirstOpen(AppRun run) => run.SetPreference("IsFirstOpen", "False");

        // "[N] (image…)" drawn first after the line `after`: N and the text of the line below it.
        static (string Number, string Text) Find(string screen, string image, string after = null)
        {
            // If the heading is missing IndexOf returns -1 and Substring throws, failing the test.
            var from = after == null ? 0 : screen.IndexOf("\n" + after + "\n");
            // The image name goes into the pattern unescaped; the captured text is the next line
            // after the image's line, trimmed, and with no match both parts are empty.
            var match = Regex.Match(screen.Substring(from), $@"\[(\d+)\] \({image}[^)]*\)\r?\n\s*(.*)");
            return (match.Groups[1].Value, match.Groups[2].Value.Trim());
        }

        /// <summary>
        /// First throws when no anime in the server's AnimeList matches.
        /// </summary>
        static string Description(AppRun run, Func<Newtonsoft.Json.Linq.JToken, bool> anime) =>
            (string)run.Server.Store.Global["AnimeList"].First(anime)["Description"];

        /// <summary>
        /// When set is given, every LayoutSuggestion row's Date is overwritten with the value's
        /// ticks as a string; the first row's Date is returned and compared as a string.
        /// </summary>
        static string SuggestionDate(AppRun run, DateTime? set = null)
        {
            using var db = new SQLiteConnection(Path.Combine(run.DataDirectory, "client.db3"));
            if (set != null)
                db.Execute("UPDATE LayoutSuggestion SET Date = ?", set.Value.Ticks.ToString());
            return db.Table<LayoutSuggestion>().First().Date;
        }

        /// <summary>
        /// Pre-order walk: each element comes before its logical children, depth first.
        /// </summary>
        static IEnumerable<Element> Tree(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(Tree).Prepend(element);

        /// <summary>
        /// Radii for GradientDrawable, an x,y pair per corner in clockwise order, converted to
        /// pixels by the scaling factor.
        /// </summary>
        static IEnumerable<float> Clockwise(CornerRadius r) =>
            new[] { r.TopLeft, r.TopLeft, r.TopRight, r.TopRight, r.BottomRight, r.BottomRight, r.BottomLeft, r.BottomLeft }
                .Select(v => (float)(v * Xamarin.Forms.Device.Info.ScalingFactor));

    }
}
