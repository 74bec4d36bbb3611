// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Stand-in hook: true once a Resource class asked for its ids (there are no library ids to map here).</summary>
        public static bool Updated { get; private set; }

        public static void UpdateIdValues() => Updated = true;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Views.ViewGroup
    {
        public CardView(Android.Content.Context context) : base(context) { }
    }
}
