/*
 * Plays a shared VideoPlayer element through an Android VideoView. OnElementChanged builds the
 * native view once, loads the element's source and subscribes to the element's play, pause, seek,
 * speed, volume and status-check events. Those requests are forwarded to the VideoView or to the
 * MediaPlayer captured on Prepared. Each CheckCurrentStatus event derives a VideoStatus from the
 * view's position and duration and the isPrepared and isReady flags, then pushes status and time
 * back to the element. Speed and volume need the prepared MediaPlayer, so OnPrepared reapplies
 * them after every source load.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Views;
using Brarito.Droid.Renderers;
using Brarito.Shared;
using Brarito.VideoPlayerLibrary;
using System;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VideoView = Android.Widget.VideoView;

[assembly: ExportRenderer(typeof(VideoPlayer), typeof(CustomVideoPlayerRenderer))]

namespace Brarito.Droid.Renderers
{
    public class CustomVideoPlayerRenderer : ViewRenderer<VideoPlayer, VideoView>
    {
        #region Fields

        /// <summary>
        /// Set on Prepared and cleared at the first Playing check, so Ready is reported only
        /// between preparing and first playback.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// True from Prepared until the next source load, or until a check finds the app not awake;
        /// while false, every check reports NotReady.
        /// </summary>
        private bool isPrepared;

        private VideoView videoView;

        private Android.Widget.MediaController mediaController;

        /// <summary>
        /// Player handed over by Prepared; it is null before that and after each InitSource, and
        /// speed and volume changes are dropped while it is null.
        /// </summary>
        private MediaPlayer mediaPlayer;

        /// <summary>
        /// Last status sent through StatusUpdate, so only changes are sent.
        /// </summary>
        private VideoStatus currentStatus;

        /// <summary>
        /// Position in milliseconds at the previous Playing check, compared with the current one to
        /// detect a stall.
        /// </summary>
        private int currentPosition;

        /// <summary>
        /// Consecutive Playing checks with an unchanged position, capped at 30.
        /// </summary>
        private int checkTicks;

        #endregion

        #region Constructors

        public CustomVideoPlayerRenderer(Context context) : base(context)
        {

        }

        #endregion

        #region Event handling

        private void OnPlayRequested(object sender, EventArgs args)
        {
            // Start and Pause act on the VideoView directly and are not gated on isPrepared.
            videoView.Start();
        }

        private void OnPauseRequested(object sender, EventArgs args)
        {
            videoView.Pause();
        }

        private void OnSeekRequest(TimeSpan position)
        {
            videoView.SeekTo((int)position.TotalMilliseconds);
        }

        private void OnSpeedRequest(float speed)
        {
            OnSpeedChanged(speed);
        }

        private void OnVolumeRequest(int volume)
        {
            OnVolumeChanged(volume);
        }

        private void OnVideoViewPrepared(object sender, EventArgs args)
        {
            OnPrepared(sender as MediaPlayer);
        }

        /// <summary>
        /// Any playback error reloads the current source from scratch, which also zeroes the
        /// element's position and duration.
        /// </summary>
        private void OnVideoViewError(object sender, Android.Media.MediaPlayer.ErrorEventArgs args)
        {
            InitSource();
        }

        #endregion

        #region Methods

        protected override void OnElementChanged(ElementChangedEventArgs<VideoPlayer> args)
        {
            base.OnElementChanged(args);

            if (args.NewElement != null)
            {
                // The native view is built only once; a later element reuses it and just gets a
                // fresh source.
                if (Control == null)
                {
                    videoView = new VideoView(Context);
                    videoView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                   
                    videoView.KeepScreenOn = true;

                    videoView.Prepared += OnVideoViewPrepared;
                    videoView.Error += OnVideoViewError;

                    SetNativeControl(videoView);
                }

                // Detaching any MediaController leaves the VideoView without built-in controls, so
                // playback is driven only by the element's requests.
                InitMediaPlayer();
                InitSource();

                args.NewElement.CheckCurrentStatus += OnCheckCurrentStatus;

                args.NewElement.PlayRequested += OnPlayRequested;
                args.NewElement.PauseRequested += OnPauseRequested;
                args.NewElement.SeekRequest += OnSeekRequest;
                args.NewElement.SpeedRequest += OnSpeedRequest;
                args.NewElement.VolumeRequest += OnVolumeRequest;
            }

            // Unhooking the old element keeps a replaced element from still driving this view.
            if (args.OldElement != null)
            {
                args.OldElement.CheckCurrentStatus -= OnCheckCurrentStatus;

                args.OldElement.PlayRequested -= OnPlayRequested;
                args.OldElement.PauseRequested -= OnPauseRequested;
                args.OldElement.SeekRequest -= OnSeekRequest;
                args.OldElement.SpeedRequest -= OnSpeedRequest;
                args.OldElement.VolumeRequest -= OnVolumeRequest;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(sender, args);

            if (args.PropertyName == VideoPlayer.SourceProperty.PropertyName)
            {
                InitSource();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Control != null && videoView != null)
            {
                videoView.Prepared -= OnVideoViewPrepared;
                videoView.Error -= OnVideoViewError;
            }

            if (Element != null)
            {
                Element.IsDisposed = true;

                Element.CheckCurrentStatus -= OnCheckCurrentStatus;

                Element.PlayRequested -= OnPlayRequested;
                Element.PauseRequested -= OnPauseRequested;
                Element.SeekRequest -= OnSeekRequest;
                Element.SpeedRequest -= OnSpeedRequest;
                Element.VolumeRequest -= OnVolumeRequest;
            }

            base.Dispose(disposing);
        }

        private void InitMediaPlayer()
        {
            videoView.SetMediaController(null);

            if (mediaController != null)
            {
                mediaController.SetMediaPlayer(null);

                mediaController = null;
            }
        }

        private void InitSource()
        {
            // Called before Xamarin.Forms OnElementChanged handler is running
            if (Element == null)
                return;

            // Clearing isPrepared makes status checks report NotReady until the new source fires
            // Prepared.
            isPrepared = false;

            // StopPlayback releases the player, so speed and volume wait for the next Prepared.
            mediaPlayer = null;

            videoView.StopPlayback();

            // Zeroing these drops the previous source's time, and OnPrepared skips its seek unless
            // Position is set again before preparing finishes.
            Element.Position = TimeSpan.Zero;
            Element.Duration = TimeSpan.Zero;


            // Unrecognised source types and blank strings leave the view stopped with nothing
            // loaded.
            if (Element.Source is UriVideoSource)
            {
                string uri = (Element.Source as UriVideoSource).Uri;

                if (!string.IsNullOrWhiteSpace(uri))
                {
                    videoView.SetVideoURI(Android.Net.Uri.Parse(uri));
                }
            }
            else if (Element.Source is FileVideoSource)
            {
                string file = (Element.Source as FileVideoSource).File;

                if (!string.IsNullOrWhiteSpace(file))
                {
                    videoView.SetVideoPath(file);
                }
            }
            else if (Element.Source is ResourceVideoSource)
            {
                string package = Context.PackageName;

                string resource = (Element.Source as ResourceVideoSource).Path;

                if (!string.IsNullOrWhiteSpace(resource))
                {
                    string path = Path.GetFileNameWithoutExtension(resource).ToLowerInvariant();

                    string uri = $"android.resource://{package}/raw/{path}";

                    videoView.SetVideoURI(Android.Net.Uri.Parse(uri));
                }
            }
        }

        private void OnCheckCurrentStatus(object sender, EventArgs e)
        {
            if (Element == null)
                return;

            var status = VideoStatus.NotReady;

            // Once cleared here, isPrepared stays false until the next Prepared, because only
            // OnPrepared sets it again.
            if(!ApplicationManager.IsApplicationAwake)
                isPrepared = false;

            if (isPrepared)
            {
                // Reached end of video
                if (videoView.CurrentPosition > 0 && videoView.Duration > 0 && videoView.Duration - videoView.CurrentPosition <= 250)
                {
                    // End means within 250 ms of the duration; for example, at 59800 of 60000 ms
                    // the gap is 200, so End is chosen even while still playing.
                    status = VideoStatus.End;
                }
                // Playing
                else if (videoView.IsPlaying && videoView.CurrentPosition > 0)
                {
                    status = VideoStatus.Playing;
                }
                // Loaded
                else if (isReady)
                {
                    status = VideoStatus.Ready;
                }
                // Buffering
                else
                {
                    // A prepared view that is paused after playing also lands here, because
                    // isReady was cleared by the first Playing check.
                    status = VideoStatus.Buffering;
                }

                // When playback reaches that window it gets paused here, so it does not run on.
                // This branch reports End on every call and returns before TimeUpdate,
                // without touching currentStatus.
                if (videoView.IsPlaying && videoView.CurrentPosition > 0 && status == VideoStatus.End)
                {
                    videoView.Pause();

                    Element.StatusUpdate(status);
    
                    return;
                }


                if (status == VideoStatus.Playing)
                {
                    // There was an issue on some devices that OnPlaybackComplete listener was never called

                    isReady = false;

                    // Workaround to also handle Stalled State
                    if (currentPosition == videoView.CurrentPosition)
                    {
                        // Check for 30 checks
                        if (checkTicks < 30)
                            checkTicks++;

                        // After 30 unchanged checks a playing video is reported as NotReady; the
                        // counter stays at 30 until the position moves, so NotReady repeats on
                        // every such check.
                        if (checkTicks >= 30)
                            status = VideoStatus.NotReady;
                    }
                    else
                    {
                        // Reset Checks
                        checkTicks = 0;
                    }

                    currentPosition = videoView.CurrentPosition;
                }
            }

            // Status reaches the element only when it changes, but time is pushed on every check,
            // including unprepared ones.
            if(currentStatus != status)
            {
                currentStatus = status;

                Element.StatusUpdate(status);
            }

            Element.TimeUpdate(TimeSpan.FromMilliseconds(videoView.CurrentPosition), TimeSpan.FromMilliseconds(videoView.Duration));
        }

        private void OnSpeedChanged(float speed)
        {
            // PlaybackParams needs API level 23, so older devices and an unprepared player ignore
            // speed changes; OnPrepared retries when Speed is not 1.
            if (mediaPlayer == null || SharedManager.OSVersion < 23)
                return;

            // The current params are read, changed and reassigned so their other settings are
            // kept.
            var playbackParams = mediaPlayer.PlaybackParams;

            playbackParams.SetSpeed(speed);

            mediaPlayer.PlaybackParams = playbackParams;

            // There was a bug where if video is paused, it will automatically start when speed is changed
            if (currentStatus != VideoStatus.Playing)
            {
                mediaPlayer.Pause();
            }
        }

        private void OnVolumeChanged(int volume)
        {
            // int.MinValue is ignored, as is any request while no player is held.
            if (mediaPlayer == null || volume == int.MinValue)
                return;

            // Volume is clamped to 0 to 100 and scaled to 0 to 1, so 150 becomes 1.0 and 40
            // becomes 0.4, with the same level for both channels.
            float singleVolume = Math.Min(100, Math.Max(0, volume)) / 100f;

            mediaPlayer.SetVolume(singleVolume, singleVolume);
        }

        private void OnPrepared(MediaPlayer mediaPlayer)
        {
            if (Element == null)
                return;

            // Both flags are set, so the next check reports Ready until playback is seen.
            isReady = true;
            isPrepared = true;

            this.mediaPlayer = mediaPlayer;

            // Speed and volume are reapplied only when they differ from 1 and 100.
            if(Element.Speed != 1)
            {
                OnSpeedChanged(Element.Speed);
            }

            if(Element.Volume != 100)
            {
                OnVolumeChanged(Element.Volume);
            }

            // Restores a Position set on the element before preparing finished.
            if(Element.Position.Ticks > 0)
            {
                videoView.SeekTo((int)Element.Position.TotalMilliseconds);
            }
        }

        #endregion
    }
}
