/*
 * Drives the app end to end through an AppRun, which takes text commands such as tap, type, wait,
 * back, sleep and wake and returns the screen that follows as text, and checks it against what the
 * served store holds. The Jobs tests each start a run with NotFirstOpen, open an anime by the tile
 * number OpenAnime finds under "Popüler olanlar", and read the player's clock with Position. The
 * Rules tests run the phone in this process and reach into CustomVideoPlayerRenderer by
 * reflection, on a player that Prepared builds over a temporary 30 s file. SlowMedia serves an
 * episode over loopback HTTP when a download must arrive slowly or without its length.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Media;
using Brarito.Droid.Renderers;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Brarito.Tests
{
    /// <summary>
    /// Sharing the "UI" collection with StartTests makes xUnit run these tests one after another
    /// rather than in parallel with them.
    /// </summary>
    [Collection("UI")]
    public class PlayerTests
    {
        #region Jobs

        [Fact]
        public void AHomeTileOpensTheAnimePageWithTheServersEpisodes()
        {
            // NotFirstOpen runs as beforeStart, so the IsFirstOpen preference is already False
            // when the app comes up.
            using var run = new AppRun(beforeStart: NotFirstOpen);
            var screen = OpenAnime(run, "anime_1");
            // Each episode the server's store holds under MainId 1 must appear by name on the
            // screen OpenAnime returned.
            foreach (var episode in run.Server.Store.Contents.Where(c => c.MainId == 1))
                Assert.Contains(episode.ContentName, screen);
        }

        [Fact]
        public void AnEpisodePlayedToItsEndIsMarkedWatchedAndListedUnderLastWatched()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            run.Do("tap 1. Bölüm");
            // A second after the tap, the screen text must report the UserLandscape orientation;
            // after back it reports User again.
            Assert.Contains("| UserLandscape |", run.Do("wait 1"));
            // Three double taps on the right edge seek to the end of the 30 s episode (the position
            // the player reads comes with its next poll).
            for (var i = 0; i < 3; i++)
            {
                run.Do("doubletap 2");
                run.Do("wait 0.5");
            }
            // After the three jumps the clock reads the full 30 s of 30 s, the end of the episode.
            Assert.Contains("00:00:30 / 00:00:30", run.Screen);
            var anime = run.Do("back");
            // Back on the anime page, the episode row carries the img_watched_fill image.
            Assert.Contains("(img_watched_fill)", anime);
            Assert.Contains("| User |", anime);
            var home = run.Do("back");
            Assert.Contains("Son izlediklerim", home);
            // The pattern needs the (anime_1) tile on the third line after the heading, followed
            // by its season and episode line, so the episode just watched sits first in that list.
            Assert.Matches(@"Son izlediklerim\r?\n.*\r?\n.*\r?\n\s*\[\d+\] \(anime_1\)\r?\n\s*1\. Sezon 1\. Bölüm", home);
        }

        [Fact]
        public void ASecondPlayAsksToResumeFromTheSavedPosition()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            run.Do("tap 1. Bölüm");
            // The clock is read after three seconds of play; back then leaves the player at about
            // that point.
            var left = Position(run.Do("wait 3"));
            run.Do("back");
            // Tapping the episode again brings up the resume question, whose text holds the saved
            // time as hh:mm:ss; the capture group pulls it out for TimeSpan.Parse.
            var saved = TimeSpan.Parse(Regex.Match(run.Do("tap 1. Bölüm"), @"Bu bölümü (\d\d:\d\d:\d\d) anından").Groups[1].Value);
            // The saved point may differ from the last read clock by up to a second either way.
            Assert.InRange(saved, left - TimeSpan.FromSeconds(1), left + TimeSpan.FromSeconds(1));
            run.Do("tap Devam et");
            // After Devam et, play starts no earlier than the saved point.
            Assert.True(Position(run.Do("wait 1")) >= saved);
        }

        [Fact]
        public void ASpeedChangeReachesThePlayer()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            run.Do("tap 1. Bölüm");
            run.Do("wait 1");
            run.Do("tap Hız");
            // The tap on 2x returns the screen at that moment, and its clock is where the measure
            // starts; 3.5 s rather than 4 leaves half a second of slack.
            var from = Position(run.Do("tap 2x"));
            // Two seconds at double speed: four seconds of the episode.
            Assert.True(Position(run.Do("wait 2")) - from >= TimeSpan.FromSeconds(3.5));
        }

        [Fact]
        public void ADownloadReachesTheDownloadsAndPlaysOffline()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            // A number taps the element shown as [5] on the screen, the same way OpenAnime taps
            // tiles; here it starts the first episode's download, which must read İndirildi a
            // second later.
            run.Do("tap 5");
            Assert.Contains("İndirildi", run.Do("wait 1"));
            run.Do("tap Gizle");
            // A second download of the episode replaces the first; it comes without its length.
            using var media = new SlowMedia(Server.Media.EpisodeSeconds, pause: 0, withLength: false);
            // Content 101 is the episode saved as downloads/1/101.mp4; pointing its FileName at
            // SlowMedia makes the next download come from there.
            run.Server.Store.Contents.First(c => c.Id == 101).FileName = media.Address;
            run.Do("back");
            OpenAnime(run, "anime_1");
            run.Do("tap 5");
            Assert.Contains("İndirildi", run.Do("wait 1"));
            run.Do("tap Gizle");
            run.Do("back");
            // With the server stopped, the downloads list and playback have only the stored file
            // to work from.
            run.Server.Stop();
            run.Do("tap (img_menu)");
            // Exactly one "1. Bölüm" row in İndirilenler shows the second download did not add a
            // row of its own.
            Assert.Single(Regex.Matches(run.Do("tap İndirilenler"), "1. Bölüm"));
            var player = run.Do("tap 1. Bölüm");
            // Carriage returns are dropped so that İndir standing alone on a line is caught
            // whatever the line ending.
            Assert.DoesNotContain("İndir\n", player.Replace("\r", ""));
            // A clock between 1 and 9 s of 30 after 1.5 s shows the file plays and its length is
            // known even though it came without Content-Length.
            Assert.Matches(@"00:00:0[1-9] / 00:00:30", run.Do("wait 1.5"));
            run.Do("back");
            // The trash icon and Sil empty the list and must also delete the file from the app's
            // data directory.
            run.Do("tap (img_trash)");
            Assert.Contains("Herhangi bir içerik bulunamadı!", run.Do("tap Sil"));
            Assert.False(File.Exists(Path.Combine(run.DataDirectory, "downloads", "1", "101.mp4")));
        }

        [Fact]
        public void CancellingADownloadRemovesThePartialFile()
        {
            // With its defaults SlowMedia sends a 600 s episode in 1024-byte pieces every 100 ms,
            // so the download is still under way when the test looks.
            using var media = new SlowMedia();
            using var run = new AppRun(beforeStart: NotFirstOpen);
            run.Server.Store.Contents.First(c => c.Id == 101).FileName = media.Address;
            OpenAnime(run, "anime_1");
            run.Do("tap 5");
            Assert.Contains("İndiriliyor", run.Do("wait 1"));
            // While downloading, the partial file already sits under its final name.
            var partial = Path.Combine(run.DataDirectory, "downloads", "1", "101.mp4");
            Assert.True(File.Exists(partial));
            run.Do("tap (img_cancel)");
            run.Do("tap İptal et");
            Assert.Contains("İptal edildi", run.Do("wait 1"));
            Assert.False(File.Exists(partial));
        }

        [Fact]
        public void TogglesReachTheListsAndTheServer()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // A new user, whose lists start empty.
            SignIn(run, "mert@example.com");
            OpenAnime(run, "anime_1");
            run.Do("tap 2");
            run.Do("tap Favoriler");
            run.Do("tap İzlendi");
            run.Do("tap Sonra izle");
            run.Do("back");
            var user = run.Server.Store.Users.First(u => u.Email == "mert@example.com");
            // The lists reach the server in the background, so SpinUntil polls for up to 5 s until
            // the user's ListsItems text mentions MainId 1.
            Assert.True(SpinWait.SpinUntil(() => user.ListsItems?.Contains("\"MainId\":1") == true, 5000));
            // The \b keeps MainId 10 and up from matching; three matches, one each for Favoriler,
            // İzlendi and Sonra izle.
            Assert.Equal(3, Regex.Matches(user.ListsItems, "\"MainId\":1\\b").Count);
            run.Do("back");
            run.Do("tap (img_menu)");
            Assert.Contains("Gökyüzü Muhafızları", run.Do("tap Favoriler"));
        }

        [Fact]
        public void AReportReachesTheServer()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            run.Do("tap 2");
            // With no one signed in, Rapor first asks for Google sign-in; Giriş Yap leads to a
            // form whose fields are typed into by number.
            Assert.Contains("Google ile giriş yapmak istiyor musun ?", run.Do("tap Rapor"));
            run.Do("tap Giriş Yap");
            run.Do("type 1 ayse@example.com");
            run.Do("type 2 Ayşe");
            run.Do("tap Devam");
            // Once signed in, Rapor opens the report box with a 0/100 character counter.
            Assert.Contains("0/100", run.Do("tap Rapor"));
            run.Do("type 1 Ses yok");
            Assert.Contains("Rapor gönderildi", run.Do("tap Onayla"));
            // Only one report may be stored, for MainId 1 with CommentId 0.
            var report = Assert.Single(run.Server.Store.Reports);
            Assert.Equal((1, 0), (report.MainId, report.CommentId));
        }

        [Fact]
        public void AnEpisodePausesWhileTheAppSleepsAndGoesOnAfter()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            OpenAnime(run, "anime_1");
            run.Do("tap 1. Bölüm");
            // The sleep command returns the screen as the app goes to sleep; its clock must not
            // move over the next 1.5 s.
            var asleep = Position(run.Do("sleep"));
            Assert.Equal(asleep, Position(run.Do("wait 1.5")));
            run.Do("wake");
            // After wake the episode plays again by itself: the button reads Duraklat and the
            // clock has moved past the sleep point.
            var awake = run.Do("wait 1.5");
            Assert.Contains("Duraklat", awake);
            Assert.True(Position(awake) > asleep);

            // One the user paused stays paused.
            run.Do("tap Duraklat");
            // The clock is read after the pause settles, and it must be unchanged after a sleep
            // and wake.
            var paused = Position(run.Do("wait 0.5"));
            run.Do("sleep");
            run.Do("wake");
            var still = run.Do("wait 1.5");
            Assert.Contains("Oynat", still);
            Assert.Equal(paused, Position(still));
        }

        [Fact]
        public void AnAdultAnimeAsksFirstWhileSensitiveIsOn()
        {
            using var run = new AppRun(beforeStart: NotFirstOpen);
            // anime_4 shows the Hassas içerik prompt first; Sonra gets past it to the page with
            // Yeni eklenen bölümler.
            Assert.Contains("Hassas içerik", OpenAnime(run, "anime_4"));
            Assert.Contains("Yeni eklenen bölümler", run.Do("tap Sonra"));
        }

        #endregion

        #region Rules

        [Fact]
        public void TheRendererReportsReadyPlayingEndAndAStallAsNotReady()
        {
            // StartInProcess runs the phone inside the test process, which is what lets the
            // reflection and MainLoop below reach the renderer.
            using var phone = AppRun.StartInProcess();
            var (player, renderer, _) = Prepared();
            Assert.Equal(VideoStatus.Ready, player.Status);
            player.Play();
            // RunUntil pumps the main loop until the status changes or 5 s pass; the Assert that
            // follows catches a timeout.
            MainLoop.Current.RunUntil(() => player.Status == VideoStatus.Playing, TimeSpan.FromSeconds(5));
            Assert.Equal(VideoStatus.Playing, player.Status);

            // A player that plays without moving on: 30 polls after the last move it is not ready.
            player.SpeedTo(0);
            // Speed 0 and a seek to 5 s keep the status Playing while the position stays still.
            player.SeekTo(TimeSpan.FromSeconds(5));
            // The renderer's private poll handler is invoked directly, so the number of polls is
            // exact rather than timed.
            var poll = typeof(CustomVideoPlayerRenderer).GetMethod("OnCheckCurrentStatus", BindingFlags.Instance | BindingFlags.NonPublic);
            for (var i = 0; i < 30; i++)
                poll.Invoke(renderer, new object[] { player, EventArgs.Empty });
            Assert.Equal(VideoStatus.Playing, player.Status);
            // The 31st poll after the seek is the one that turns Playing into NotReady.
            poll.Invoke(renderer, new object[] { player, EventArgs.Empty });
            Assert.Equal(VideoStatus.NotReady, player.Status);

            player.SpeedTo(1);
            // Back at normal speed, a seek to Duration has the player reach End.
            player.SeekTo(player.Duration);
            MainLoop.Current.RunUntil(() => player.Status == VideoStatus.End, TimeSpan.FromSeconds(5));
            Assert.Equal(VideoStatus.End, player.Status);
        }

        [Fact]
        public void VolumeIsClampedToZeroToAHundred()
        {
            using var phone = AppRun.StartInProcess();
            var (player, _, media) = Prepared();
            // VolumeTo takes 0 to 100 and the MediaPlayer gets 0 to 1: 150 clamps to 1, -20 to 0,
            // and 40 becomes 0.4.
            player.VolumeTo(150);
            Assert.Equal(1f, media.LeftVolume);
            player.VolumeTo(-20);
            Assert.Equal(0f, media.RightVolume);
            player.VolumeTo(40);
            Assert.Equal(0.4f, media.LeftVolume);

            // A new source releases the player: a volume asked before it is prepared waits for it.
            player.Source = new FileVideoSource { File = ((FileVideoSource)player.Source).File };
            // After a fresh FileVideoSource for the same file, VolumeTo(10) must leave the
            // MediaPlayer read earlier at 0.4.
            player.VolumeTo(10);
            Assert.Equal(0.4f, media.LeftVolume);
        }

        [Fact]
        public void LastWatchedKeepsTheFifteenNewest()
        {
            using var phone = AppRun.StartInProcess();
            // Sixteen inserts with MainId 1 to 16; the list keeps 15 and the first one, MainId 1,
            // is gone.
            for (var i = 1; i <= 16; i++)
                DatabaseManager.CurrentUser.InsertLastWatched(new LayoutCombine(i, i, "Anime " + i, "Bölüm", "image"));
            var list = DatabaseManager.CurrentUser.GetLastWatchedList();
            Assert.Equal(15, list.Count);
            Assert.DoesNotContain(list, t => t.MainId == 1);
        }

        #endregion

        #region Helpers

        static void NotFirstOpen(AppRun run) => run.SetPreference("IsFirstOpen", "False");

        // The tile of the anime under "Popüler olanlar".
        static string OpenAnime(AppRun run, string image)
        {
            // Cutting the screen at "Popüler olanlar" makes the match take the tile in that
            // section, not an earlier one with the same image.
            var screen = run.Screen.Substring(run.Screen.IndexOf("Popüler olanlar"));
            // Tiles appear as "[n] (image)"; the captured n is what gets tapped.
            return run.Do("tap " + Regex.Match(screen, $@"\[(\d+)\] \({image}\)").Groups[1].Value);
        }

        static void SignIn(AppRun run, string email)
        {
            // The profile icon opens a form: field 1 takes the email, field 2 a name, and back
            // returns to the home screen.
            run.Do("tap (img_profile)");
            run.Do("type 1 " + email);
            run.Do("type 2 Mert");
            run.Do("tap Devam");
            run.Do("back");
        }

        /// <summary>
        /// Takes the first hh:mm:ss before " / 00:00:30", which is the player's current time
        /// against the 30 s length.
        /// </summary>
        static TimeSpan Position(string screen) => TimeSpan.Parse(Regex.Match(screen, @"(\d\d:\d\d:\d\d) / 00:00:30").Groups[1].Value);

        // A 30 s episode from a file, on a player with its renderer, once the renderer reports it loaded.
        static (VideoPlayer player, CustomVideoPlayerRenderer renderer, MediaPlayer media) Prepared()
        {
            // A new Guid in the name keeps each call's temp file apart; Server.Media.Wav(30)
            // supplies the 30 s of audio.
            var file = Path.Combine(Path.GetTempPath(), "brarito-episode-" + Guid.NewGuid().ToString("N") + ".wav");
            File.WriteAllBytes(file, Server.Media.Wav(30));
            var player = new VideoPlayer();
            var renderer = new CustomVideoPlayerRenderer(new Android.Content.Context());
            ((IVisualElementRenderer)renderer).SetElement(player);
            player.Source = new FileVideoSource { File = file };
            // The renderer loads the file asynchronously, so the loop runs until it reports Ready,
            // for up to 5 s.
            MainLoop.Current.RunUntil(() => player.Status == VideoStatus.Ready, TimeSpan.FromSeconds(5));
            // The renderer's private mediaPlayer field is read so tests can check the volumes it
            // was given.
            var media = (MediaPlayer)typeof(CustomVideoPlayerRenderer).GetField("mediaPlayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(renderer);
            return (player, renderer, media);
        }

        /// <summary>
        /// A media host, on a slow line unless told otherwise: the header of an episode (a long one
        /// by default), with or without its length, then a few bytes now and then.
        /// </summary>
        sealed class SlowMedia : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port, which Address reads back from
            /// LocalEndpoint once Start has run.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly int seconds, pause;
            readonly bool withLength;

            public SlowMedia(int seconds = 600, int pause = 100, bool withLength = true)
            {
                (this.seconds, this.pause, this.withLength) = (seconds, pause, withLength);
                listener.Start();
                // A background thread does not keep the test process alive after the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Address => $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/media/slow.wav";

            void Serve()
            {
                // Stopping the listener in Dispose makes AcceptTcpClient throw SocketException,
                // which ends this loop; a client that hangs up mid-send raises IOException, which
                // ends only its own thread.
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        // Each client gets its own thread, so a second download is served while
                        // the first is still being sent.
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                {
                                    var stream = client.GetStream();
                                    // The request is read once and not parsed; any path gets the
                                    // same answer.
                                    stream.Read(new byte[4096], 0, 4096);
                                    var body = Server.Media.Wav(seconds);
                                    // Without Content-Length, Connection: close tells the client
                                    // the body ends when the socket closes.
                                    var length = withLength ? $"Content-Length: {body.Length}\r\n" : "";
                                    var head = System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: audio/wav\r\n{length}Connection: close\r\n\r\n");
                                    stream.Write(head);
                                    // The body goes out in 1024-byte pieces with pause
                                    // milliseconds between them, so a pause of 0 sends it at once.
                                    for (var at = 0; at < body.Length; at += 1024)
                                    {
                                        stream.Write(body, at, Math.Min(1024, body.Length - at));
                                        Thread.Sleep(pause);
                                    }
                                }
                            }
                            catch (IOException) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }

            public void Dispose() => listener.Stop();
        }

        #endregion
    }
}
