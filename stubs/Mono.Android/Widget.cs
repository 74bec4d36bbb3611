// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
using System;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        static Toast current;

        readonly string text;

        Toast(string text) => this.text = text;

        /// <summary>Stand-in hook: the text of the last shown toast that was not cancelled.</summary>
        public static string LastShown => current?.text;

        public static event Action<string> Shown;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            current = this;
            Shown?.Invoke(text);
        }

        public void Cancel()
        {
            if (current == this)
                current = null;
        }
    }

    public class MediaController : Views.View
    {
        IMediaPlayerControl player;

        public MediaController(Context context) : base(context) { }

        public void SetMediaPlayer(IMediaPlayerControl player) => this.player = player;

        public interface IMediaPlayerControl { }
    }
}
