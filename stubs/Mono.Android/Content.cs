// Stand-in for Mono.Android: only the Android types Brarito's Droid head calls; it records what it is told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        /// <summary>The package of the app's manifest (Properties/AndroidManifest.xml beside the program).</summary>
        public string PackageName => (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root.Attribute("package");
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(string action) => Action = action;

        public string Action { get; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }

    public enum Permission { }

    public enum ScreenOrientation { Unspecified = -1, User = 2, UserLandscape = 11 }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { M = 23, O = 26, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>Settable stand-in: the API level of the pretended device.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.R;
        }
    }

    public static class Process
    {
        /// <summary>Stand-in hook: set when the app killed its own process; the device ends on it.</summary>
        public static bool Killed { get; set; }

        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void KillProcess(int pid) => Killed = true;
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
