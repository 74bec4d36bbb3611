// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        /// <summary>Stand-in hook: the device shows the screen an activity asked for.</summary>
        public static event Action<Activity, Intent, int> ActivityRequested;

        public Activity() => Window = new Window(this);

        public Window Window { get; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        /// <summary>
        /// Only sets IsFinishing; unlike Android, no pause, stop or destroy of the activity
        /// follows.
        /// </summary>
        public void Finish() => IsFinishing = true;

        /// <summary>
        /// Unlike Android, no activity is started and the caller is not paused; only
        /// ActivityRequested is raised.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityRequested?.Invoke(this, intent, requestCode);

        internal void Create(Bundle state) => OnCreate(state);
        internal void Start()
        {
            OnStart();
            SurfaceChanged?.Invoke(true);
        }
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop()
        {
            OnStop();
            SurfaceChanged?.Invoke(false);
        }

        /// <summary>Stand-in hook: the window's surfaces go (false) when the activity stops and come back (true) when it starts.</summary>
        internal event Action<bool> SurfaceChanged;
        internal void SendResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>Stand-in for the system driving an activity's lifecycle.</summary>
    public static class Instrumentation
    {
        public static Activity Launch(Type activityType, Bundle state = null)
        {
            var activity = (Activity)System.Activator.CreateInstance(activityType);
            activity.Create(state);
            Resume(activity);
            return activity;
        }

        public static void Pause(Activity activity)
        {
            activity.Pause();
            activity.Stop();
        }

        public static void Resume(Activity activity)
        {
            activity.Start();
            activity.Resume();
        }

        public static void SendResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.SendResult(requestCode, resultCode, data);
    }
}
