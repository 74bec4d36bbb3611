/*
 * Drives the app's comment screens end to end: each test sends text commands to an AppRun and
 * reads back the screen text it returns, then checks what is drawn and, where it matters, what the
 * server's in-memory Store holds. The helpers find a touchable element by the number printed
 * before its line, sign in through the profile sheet, and reach the comment list through the
 * second anime_1 tile and the page menu. Start marks the app as already opened, so the first-open
 * popup never covers the home page. Two tests start the phone inside this process to reach a view
 * model, the popup stack and Android renderers directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Graphics.Drawables;
using Brarito.Custom.Views;
using Brarito.Device;
using Brarito.Droid.Renderers;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Server;
using Brarito.Shared;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Brarito.Tests
{
    /// <summary>
    /// xUnit never runs two tests of one collection at the same time, and the other UI test classes
    /// share this collection, so only one app or in-process phone is live at once.
    /// </summary>
    [Collection("UI")]
    public class CommentTests
    {
        // Seed: anime 1 has 12 comments (ids 1-12, newest first, Ayşe wrote 3, 6, 9, 12); comment 2 has 6 replies.
        static AppRun Start() => new AppRun(beforeStart: r => r.SetPreference("IsFirstOpen", "False"));

        // The number of the n-th touchable element whose line shows the text.
        static string N(string screen, string text, int nth = 0) =>
            Regex.Matches(screen, @"\[(\d+)\] (.*)").Where(m => m.Groups[2].Value.Contains(text)).ElementAt(nth).Groups[1].Value;

        /// <summary>
        /// Resolves the text to its element number on the current screen before tapping, so a label
        /// repeated on several lines is picked by its zero-based nth match; with too few matches
        /// ElementAt throws and the test fails.
        /// </summary>
        static string Tap(AppRun run, string text, int nth = 0) => run.Do("tap " + N(run.Screen, text, nth));

        /// <summary>
        /// Escaping makes characters such as '!' or '(' match literally; every occurrence anywhere
        /// on the screen counts, which is how duplicated cards are caught.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        /// <summary>
        /// Multiline lets $ match at each line end, so only lines ending right after a numbered
        /// "Yanıtla" element count, one per card: 10 after the first page, 12 once the list is
        /// scrolled.
        /// </summary>
        static int Cards(string screen) => Regex.Matches(screen, @"\] Yanıtla$", RegexOptions.Multiline).Count;

        /// <summary>
        /// Types the address into field 1 and the name into field 2, confirms, then sends back to
        /// leave the sign-in screen.
        /// </summary>
        static void SignIn(AppRun run, string email, string name)
        {
            Tap(run, "(img_profile)");
            run.Do("type 1 " + email);
            run.Do("type 2 " + name);
            run.Do("tap Devam");
            run.Do("back");
        }

        /// <summary>
        /// Returns the comment list's screen so a caller can assert on the first page without
        /// another read.
        /// </summary>
        static string OpenComments(AppRun run)
        {
            // The first anime_1 tile is a new episode (the player); the second opens the anime page.
            Tap(run, "(anime_1)", 1);
            // On the anime page the first (img_more) is the page menu that holds Yorumlar.
            Tap(run, "(img_more)");
            return run.Do("tap Yorumlar");
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about five seconds, for server-side effects that can
        /// land after the tap returns; the final Assert evaluates once more, so a timeout fails the
        /// test.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (var i = 0; i < 50 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        #region Jobs

        [Fact]
        public void CommentsArePagedAsTheListScrollsToItsEnd()
        {
            using var run = Start();
            // The first page holds 10 of the 12 seeded comments, and comment 1, the oldest, is not
            // among them yet.
            Assert.Equal(10, Cards(OpenComments(run)));
            Assert.DoesNotContain("Animasyon kalitesi harika!", run.Screen);

            // Scrolling element 2 to its end asks for the next page; 12 cards and a single copy of
            // the text show that the last two were appended once.
            run.Do("scroll 2");
            Assert.Equal(12, Cards(run.Screen));
            Assert.Equal(1, Count(run.Screen, "Animasyon kalitesi harika!"));
        }

        [Fact]
        public void ACommentAndAReplyAreShownAtOnceAndAfterAReload()
        {
            using var run = Start();
            SignIn(run, "ayse@example.com", "Ayşe");
            OpenComments(run);
            Tap(run, "(img_comment_write)");
            run.Do("type 1 Yeni yorumum");
            // The screen returned by Gönder must already show the new comment, with no reload in
            // between.
            Assert.Contains("Yeni yorumum", run.Do("tap Gönder"));

            Tap(run, "Yanıtla", 1);
            run.Do("type 1 Bence de");
            // The reply count on the second card reads one as soon as the reply is sent.
            Assert.Contains("Yanıtlar (1)", run.Do("tap Gönder"));

            // Leaving the list and reopening it through the page menu loads it again, so what
            // follows checks what was kept and not only what was drawn.
            run.Do("back");
            Tap(run, "(img_more)");
            run.Do("tap Yorumlar");
            Assert.Contains("Yeni yorumum", run.Screen);
            Assert.Contains("Bence de", run.Do("tap Yanıtlar (1)"));
        }

        [Fact]
        public void AReactionIsAddedChangedAndRemovedAndTheServerKeepsIt()
        {
            using var run = Start();
            SignIn(run, "ayse@example.com", "Ayşe");
            OpenComments(run);
            // Signed in, the others' comments come first: the second card is Mehmet's comment 10, without reactions.
            var like = N(run.Screen, "Beğen", 1);
            run.Do("tap " + like);
            // User 1 is the signed-in account; a plain tap stores LikeType 0.
            Until(() => run.Server.Store.Reactions.Any(r => r.CommentId == 10 && r.UserId == 1 && r.LikeType == 0));

            // The long press opens the reaction picker; choosing img_love shows its label on the
            // card and the stored type becomes 1.
            run.Do("longpress " + like);
            run.Do("tap " + N(run.Screen, "(img_love)"));
            Assert.Contains("Muhteşem", run.Screen);
            Until(() => run.Server.Store.Reactions.Any(r => r.CommentId == 10 && r.LikeType == 1));

            run.Do("back");
            Tap(run, "(img_more)");
            run.Do("tap Yorumlar");
            Assert.Contains("Muhteşem", run.Screen);
            // Tapping the shown reaction removes it, both from the card and from the server.
            run.Do("tap Muhteşem");
            Assert.DoesNotContain("Muhteşem", run.Screen);
            Until(() => !run.Server.Store.Reactions.Any(r => r.CommentId == 10));
        }

        [Fact]
        public void RepliesOpenAndMoreRepliesFollow()
        {
            using var run = Start();
            OpenComments(run);
            // Newest first, the first page holds comments 12 to 3, so comment 2 with its six
            // replies sits on the page the scroll loads.
            run.Do("scroll 2");
            run.Do("tap Yanıtlar (6)");
            Assert.Contains("Ben de dinliyorum.", run.Screen);
            Assert.DoesNotContain("Katılmıyorum :)", run.Screen);

            // The first batch of replies holds one text but not the other; the button loads the
            // rest and is gone once no more are left.
            run.Do("tap Daha fazla yanıt");
            Assert.Contains("Katılmıyorum :)", run.Screen);
            Assert.DoesNotContain("Daha fazla yanıt", run.Screen);
        }

        [Fact]
        public void ASpoilerOpensOnTap()
        {
            using var run = Start();
            // The spoiler text stays hidden until its warning area is tapped.
            Assert.DoesNotContain("Finalde pilot aslında prensmiş!", OpenComments(run));
            Assert.Contains("Finalde pilot aslında prensmiş!", run.Do("tap Spoiler içeren alan!"));
        }

        [Fact]
        public void AnOwnCommentIsDeleted()
        {
            using var run = Start();
            SignIn(run, "ayse@example.com", "Ayşe");
            OpenComments(run);
            // Own comments follow the others': comment 3 is the last card.
            Tap(run, "(img_more)", 11);
            // Sil opens a confirmation, Yorumu sil confirms and Tamam closes the result; the row
            // stays in the store with IsDeleted set, which Single proves, and vanishes from the
            // list.
            run.Do("tap Sil");
            run.Do("tap Yorumu sil");
            Assert.DoesNotContain("İkinci sezonu bekliyorum.", run.Do("tap Tamam"));
            Assert.True(run.Server.Store.Comments.Single(c => c.CommentId == 3).IsDeleted);
        }

        [Fact]
        public void AnotherUsersCommentIsReported()
        {
            using var run = Start();
            SignIn(run, "ayse@example.com", "Ayşe");
            OpenComments(run);
            // The second card's menu, which the last assertion shows is comment 10.
            Tap(run, "(img_more)", 1);
            run.Do("tap Raporla");
            run.Do("type 1 Hakaret var");
            Assert.Contains("Rapor gönderildi", Tap(run, "(img_flag_report)"));

            // Assert.Single also proves that exactly one report was filed; the description arrives
            // compressed, so Store.Decompress restores it before the tuple is compared.
            var report = Assert.Single(run.Server.Store.Reports);
            Assert.Equal((1, 10, "Hakaret var"), (report.UserId, report.CommentId, Store.Decompress(report.Description)));
        }

        [Fact]
        public void AnotherUsersProfileShowsItsListsOrTheirLock()
        {
            using var run = Start();
            OpenComments(run);
            // A name on a card opens that user's profile.
            run.Do("tap Zeynep");
            Assert.Contains("Henüz herhangi bir izlenen anime yok.", run.Screen);
            // Four favourites: the profile shows three, "Tümünü gör" all of them.
            Assert.DoesNotContain("Okul Sonrası Kulübü", run.Screen);
            Assert.Contains("Okul Sonrası Kulübü", run.Do("tap Tümünü gör"));

            // One back leaves the full favourites list and the next leaves the profile, back to
            // the comment list.
            Tap(run, "(img_back)");
            Tap(run, "(img_back)");
            run.Do("tap Mehmet");
            // A user who hid the lists shows the lock text and none of the list sections.
            Assert.Contains("Bu kullanıcı listelerini gizlemiş.", run.Screen);
            Assert.DoesNotContain("Favori animeleri", run.Screen);
        }

        [Fact]
        public void TheFlowShowsBothFeedsPagedWithTheirAnime()
        {
            using var run = Start();
            SignIn(run, "mehmet@example.com", "Mehmet");
            Tap(run, "(img_menu)");
            run.Do("tap Yorum Akışı");
            // Both feeds page by 10: scrolling the (liste) element takes the all-comments feed
            // from 10 to 15 cards.
            Assert.Equal(10, Cards(run.Screen));
            Assert.Contains("Demir Şehir", run.Screen);
            Assert.Equal(15, Cards(run.Do("scroll " + N(run.Screen, "(liste)"))));

            // Mehmet's lists hold only anime 4, which nobody has written about.
            Assert.Contains("Henüz hiç yorum yok", run.Do("tap Takip edilenler"));
            // The chosen feed is stored in the FlowType preference, so it survives a restart.
            Assert.Equal("Followed", run.GetPreference("FlowType"));

            // A page stays in the feed it was asked for when the feed is switched before it comes;
            // the feed still loading its first page asks for nothing; a recycled card loses its anime.
            using var phone = AppRun.StartInProcess(run.Server.Address);
            // Building the view model starts loading the all-comments feed; RunUntil pumps the
            // main loop until its first page arrives, with a ten-second limit.
            var flow = new FlowPageViewModel();
            MainLoop.Current.RunUntil(() => flow.AllComments != null, TimeSpan.FromSeconds(10));
            flow.LoadRequestCommand.Execute(null);
            flow.IsFollowed = true;
            flow.LoadRequestCommand.Execute(null);
            MainLoop.Current.RunUntil(() => flow.AllComments.Count > 10 && flow.FollowedComments != null, TimeSpan.FromSeconds(10));
            // 15 is the first page of 10 plus the 5 the second request brought, and that page did
            // not leak into the followed feed.
            Assert.Equal(15, flow.AllComments.Count);
            Assert.Empty(flow.FollowedComments);
            // Clearing Content on a card that holds a loaded item must complete without throwing.
            new CustomFlowComment { Content = flow.AllComments[0].Content }.Content = null;
        }

        #endregion

        #region Rules

        [Fact]
        public void PagingShowsEachCommentOnceWithOwnAndJustWrittenOnes()
        {
            using var run = Start();
            SignIn(run, "ali@example.com", "Ali");
            OpenComments(run);
            // Two comments are written before paging, so the list holds 12 seeded plus 2 new ones.
            foreach (var text in new[] { "Birinci", "İkinci" })
            {
                Tap(run, "(img_comment_write)");
                run.Do("type 1 " + text);
                run.Do("tap Gönder");
            }

            // 14 cards with one copy each of the oldest and newest seeded texts: the second page
            // neither repeats a card nor drops one.
            run.Do("scroll 2");
            Assert.Equal(14, Cards(run.Screen));
            Assert.Equal(1, Count(run.Screen, "Animasyon kalitesi harika!"));
            Assert.Equal(1, Count(run.Screen, "Bugün bitirdim"));
        }

        [Fact]
        public void TheCountSumsEveryReactionAndTheThreeMostCommonAreShown()
        {
            using var run = Start();
            // Comment 12 holds two likes and a love; two hugs and a cry join them.
            run.Server.Store.Reactions.AddRange(new[] { (2, 2), (3, 2), (4, 5) }.Select(r => new Reaction { CommentId = 12, UserId = r.Item1 + 10, LikeType = r.Item2 }));
            // Splitting on the comment's text and then on its Beğen button leaves only that card's
            // reaction icons and count.
            var card = OpenComments(run).Split("Bugün bitirdim, çok güzeldi.")[1].Split("Beğen")[0];
            // Spaces and element numbers are stripped, leaving the top three icons in order and
            // the total: 2 likes, 1 love, 2 hugs and 1 cry make 6.
            Assert.Equal("(img_like)(img_hug)(img_love)6", Regex.Replace(card, @"\s|\[\d+\]", ""));
        }

        [Fact]
        public void DeletingAnOwnReplyLowersItsCommentsReplyCount()
        {
            using var run = Start();
            SignIn(run, "ayse@example.com", "Ayşe");
            OpenComments(run);
            // Signed in, the others' comments 11, 10, 8, 7, 5, 4, 2 lead the list, so comment 2 is
            // on the first page and no scroll is needed.
            run.Do("tap Yanıtlar (6)");
            // Own replies follow the others': 13 is the fifth of comment 2, the seventh card.
            Tap(run, "(img_more)", 11);
            run.Do("tap Sil");
            run.Do("tap Yorumu sil");
            run.Do("tap Tamam");
            // The parent card's count falls from 6 to 5 on the same screen, while the store keeps
            // reply 13 marked deleted.
            Assert.Contains("Yanıtlar (5)", run.Screen);
            Assert.True(run.Server.Store.Comments.Single(c => c.CommentId == 13).IsDeleted);
        }

        [Fact]
        public void CompressedTextCrossesBetweenAppAndServer()
        {
            const string text = "Çok güzel, değil mi? 👍";
            // Checks both directions, client serializer to server decompressor and server
            // compressor to client deserializer, with Turkish letters and an emoji that takes a
            // surrogate pair in UTF-16.
            Assert.Equal(text, Store.Decompress(Compress.Serialize(text)));
            Assert.Equal(text, Compress.Deserialize(Store.Compress(text)));
        }

        // The renderer is looked for in the process: the phone runs here.
        [Fact]
        public void TheEditorsNativeBackgroundIsCleared()
        {
            // A server of its own is started here, and the first-open flag is set inside the phone
            // before it starts.
            using var server = ServerApp.Start();
            using var phone = AppRun.StartInProcess(server.Address, () => Preferences.Set("IsFirstOpen", "False"));
            phone.Do("tap " + N(phone.Screen(), "(anime_1)", 1));
            phone.Do("tap " + N(phone.Screen(), "(img_more)"));
            // Rapor asks for a sign-in first; after it, the second Rapor opens the report popup.
            phone.Do("tap Rapor");
            phone.Do("tap Giriş Yap");
            phone.Do("type 1 ayse@example.com");
            phone.Do("type 2 Ayşe");
            phone.Do("tap Devam");
            phone.Do("tap Rapor");

            // The editor is looked for in the popup on top of PopupNavigation's stack; the cast
            // throws if its renderer is not CustomEditorRenderer_Droid.
            var editor = PopupNavigation.Instance.PopupStack.Last().Descendants().OfType<Editor>().First();
            var renderer = (CustomEditorRenderer_Droid)Xamarin.Forms.Platform.Android.Platform.GetRenderer(editor);
            // The native background must be a ColorDrawable whose colour is Transparent.
            Assert.Equal(Android.Graphics.Color.Transparent, ((ColorDrawable)renderer.Control.Background).Color);
        }

        #endregion
    }
}
