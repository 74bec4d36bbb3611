using Brarito.Shared;
using System;
using Xamarin.Forms;

namespace Brarito.VideoPlayerLibrary
{
    /// <summary>
    /// The shared side of the video player. It asks the platform renderer for its state four times
    /// a second (CheckCurrentStatus); the renderer answers with StatusUpdate and TimeUpdate and
    /// carries out the requests raised by Play, Pause, SeekTo, SpeedTo and VolumeTo.
    /// </summary>
    public class VideoPlayer : View, IVideoPlayerController
    {
        #region Fields

        private VideoStatus status;
        private TimeSpan position;
        private TimeSpan duration;

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));

        public event EventHandler CheckCurrentStatus;
        public event EventHandler PlayRequested;
        public event EventHandler PauseRequested;
        public event Action<TimeSpan> SeekRequest;
        public event Action<float> SpeedRequest;
        public event Action<int> VolumeRequest;

        #endregion Fields

        #region Properties

        public VideoSource Source { get => (VideoSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public VideoStatus Status { get => status; set { status = value; OnPropertyChanged(); } }
        /// <summary>
        /// Set before the video is prepared, it is where playback starts.
        /// </summary>
        public TimeSpan Position { get => position; set { position = value; OnPropertyChanged(); } }
        public TimeSpan Duration { get => duration; set { duration = value; OnPropertyChanged(); } }
        public float Speed { get; private set; } = 1;
        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Volume { get; private set; } = 100;
        /// <summary>
        /// Set by the renderer when it goes; the polling stops then.
        /// </summary>
        public bool IsDisposed { get; set; }

        #endregion Properties

        #region Constructors

        public VideoPlayer()
        {
            PagePropertyManager.ActivePlayer = this;
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                CheckCurrentStatus?.Invoke(this, EventArgs.Empty);
                return !IsDisposed;
            });
        }

        #endregion Constructors

        #region Methods

        public void Play() => PlayRequested?.Invoke(this, EventArgs.Empty);

        public void Pause() => PauseRequested?.Invoke(this, EventArgs.Empty);

        public void SeekTo(TimeSpan position) => SeekRequest?.Invoke(position);

        public void SpeedTo(float speed) => SpeedRequest?.Invoke(Speed = speed);

        public void VolumeTo(int volume) => VolumeRequest?.Invoke(Volume = volume);

        public void StatusUpdate(VideoStatus status) => Status = status;

        public void TimeUpdate(TimeSpan position, TimeSpan duration)
        {
            Position = position;
            Duration = duration;
        }

        #endregion Methods
    }
}
