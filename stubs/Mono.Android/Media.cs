// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
// VideoView plays on the wall clock: the length comes from the media's RIFF/WAV header.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;

namespace Android.Media
{
    public sealed class PlaybackParams : Java.Lang.Object
    {
        public float Speed { get; private set; } = 1;

        public PlaybackParams SetSpeed(float speed)
        {
            Speed = speed;
            return this;
        }
    }

    /// <summary>A player on the wall clock: the position runs at Speed while playing, up to Duration.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        readonly Stopwatch clock = Stopwatch.StartNew();
        double baseMs;
        double baseAt;
        bool playing;
        float speed = 1;

        internal MediaPlayer(int duration) => Duration = duration;

        public int Duration { get; }
        public int CurrentPosition => (int)Math.Min(Duration, baseMs + (playing ? (clock.Elapsed.TotalMilliseconds - baseAt) * speed : 0));
        public bool IsPlaying => playing && CurrentPosition < Duration;
        public float LeftVolume { get; private set; } = 1;
        public float RightVolume { get; private set; } = 1;

        /// <summary>As on Android, setting a speed above 0 starts a paused player.</summary>
        public PlaybackParams PlaybackParams
        {
            get => new PlaybackParams().SetSpeed(speed);
            set
            {
                Anchor(CurrentPosition);
                speed = value.Speed;
                if (speed > 0)
                    Start();
            }
        }

        public void Start()
        {
            Anchor(CurrentPosition >= Duration ? 0 : CurrentPosition);
            playing = true;
        }

        public void Pause()
        {
            Anchor(CurrentPosition);
            playing = false;
        }

        public void SeekTo(int msec) => Anchor(Math.Max(0, Math.Min(Duration, msec)));

        /// <summary>
        /// Unlike Android's MediaPlayer, which changes the output level, this stub only records the
        /// two volumes for later reading.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
            LeftVolume = leftVolume;
            RightVolume = rightVolume;
        }

        void Anchor(double positionMs)
        {
            baseMs = positionMs;
            baseAt = clock.Elapsed.TotalMilliseconds;
        }

        public class ErrorEventArgs : EventArgs { }
    }
}

namespace Android.Widget
{
    public class VideoView : Views.View
    {
        static readonly HttpClient http = new HttpClient();

        MediaPlayer player;
        object request;
        MediaController controller;
        // As on Android, Start and SeekTo before the media is prepared take effect once it is.
        bool startWhenPrepared;
        int seekWhenPrepared;

        public VideoView(Context context) : base(context)
        {
            if (context is App.Activity activity)
                activity.SurfaceChanged += OnSurfaceChanged;
        }

        /// <summary>Raised on the main thread with the MediaPlayer as sender once the media's length is read.</summary>
        public event EventHandler Prepared;
        public event EventHandler<MediaPlayer.ErrorEventArgs> Error;

        public int CurrentPosition => player?.CurrentPosition ?? 0;
        /// <summary>
        /// Before the media is prepared this gives 0, whereas Android's VideoView returns -1 from
        /// Duration while it is not in a playback state.
        /// </summary>
        public int Duration => player?.Duration ?? 0;
        public bool IsPlaying => player?.IsPlaying ?? false;

        public void SetVideoPath(string path) => SetVideoURI(Net.Uri.Parse(path));

        public void SetVideoURI(Net.Uri uri)
        {
            player = null;
            seekWhenPrepared = 0;
            var main = SynchronizationContext.Current ?? new SynchronizationContext();
            var source = uri.ToString();
            var current = request = new object();
            Task.Run(() => ReadDuration(source)).ContinueWith(read => main.Post(_ =>
            {
                if (request != current)
                    return;
                if (read.IsFaulted)
                {
                    Error?.Invoke(this, new MediaPlayer.ErrorEventArgs());
                    return;
                }
                player = new MediaPlayer(read.Result);
                Prepared?.Invoke(player, EventArgs.Empty);
                if (seekWhenPrepared > 0)
                    player?.SeekTo(seekWhenPrepared);
                if (startWhenPrepared)
                    player?.Start();
            }, null));
        }

        /// <summary>
        /// The controller is only stored: nothing shows controls or links the controller to this
        /// view, whereas Android's VideoView attaches the controller, gives it the view as its
        /// player and anchors it to the view.
        /// </summary>
        public void SetMediaController(MediaController controller) => this.controller = controller;

        public void Start()
        {
            startWhenPrepared = true;
            player?.Start();
        }

        public void Pause()
        {
            startWhenPrepared = false;
            player?.Pause();
        }

        public void SeekTo(int msec)
        {
            if (player == null)
                seekWhenPrepared = msec;
            else
                player.SeekTo(msec);
        }

        public void StopPlayback()
        {
            player = null;
            request = null;
            startWhenPrepared = false;
        }

        // As on Android: playback pauses when the surface goes; when it comes back the media is prepared again where it was.
        void OnSurfaceChanged(bool available)
        {
            if (!available)
                Pause();
            else if (player != null)
                Prepared?.Invoke(player, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike Android's VideoView, which decodes the usual video containers such as MP4, this
        /// stub understands only a RIFF/WAVE header, so any other media raises Error instead of
        /// Prepared.
        /// </summary>
        static async Task<int> ReadDuration(string source)
        {
            var header = new byte[4096];
            int length;
            if (source.StartsWith("http://") || source.StartsWith("https://"))
            {
                using (var response = await http.GetAsync(source, HttpCompletionOption.ResponseHeadersRead))
                using (var stream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                    length = await ReadAtMost(stream, header);
            }
            else
            {
                using (var stream = File.OpenRead(source.StartsWith("file://") ? new System.Uri(source).LocalPath : source))
                    length = await ReadAtMost(stream, header);
            }
            return WaveDuration(header, length);
        }

        static async Task<int> ReadAtMost(Stream stream, byte[] buffer)
        {
            int total = 0, read;
            while (total < buffer.Length && (read = await stream.ReadAsync(buffer, total, buffer.Length - total)) > 0)
                total += read;
            return total;
        }

        /// <summary>Length in ms of a RIFF/WAVE file: the data chunk's size over the fmt chunk's byte rate.</summary>
        static int WaveDuration(byte[] h, int length)
        {
            if (length < 12 || Encoding.ASCII.GetString(h, 0, 4) != "RIFF" || Encoding.ASCII.GetString(h, 8, 4) != "WAVE")
                throw new InvalidDataException("Not a WAV file");
            int byteRate = 0;
            for (int at = 12; at + 8 <= length; at += 8 + BitConverter.ToInt32(h, at + 4) + (BitConverter.ToInt32(h, at + 4) & 1))
            {
                var id = Encoding.ASCII.GetString(h, at, 4);
                if (id == "fmt " && at + 20 <= length)
                    byteRate = BitConverter.ToInt32(h, at + 16);
                else if (id == "data" && byteRate > 0)
                    return (int)(BitConverter.ToUInt32(h, at + 4) * 1000L / byteRate);
            }
            throw new InvalidDataException("No fmt/data chunk in the WAV header");
        }
    }
}
