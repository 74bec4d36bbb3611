// Stand-in for Xamarin.Essentials (device side): only what Brarito calls. Files live in FileSystem.AppDataDirectory,
// the network state comes from this machine's interfaces, Browser records the address it is asked to open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>Settable stand-in: the device (or a test) points it at the app's data folder.</summary>
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "Brarito");
    }

    /// <summary>A string map kept as an XML file in the app's data folder.</summary>
    static class Store
    {
        public static Dictionary<string, string> Load(string name)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, name);
            return File.Exists(path) ? XDocument.Load(path).Root.Elements().ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value")) : new Dictionary<string, string>();
        }

        public static void Save(string name, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            new XElement("map", values.Select(v => new XElement("string", new XAttribute("key", v.Key), new XAttribute("value", v.Value)))).Save(Path.Combine(FileSystem.AppDataDirectory, name));
        }
    }

    public static class SecureStorage
    {
        const string File = "securestorage.xml";

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Load(File).TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Store.Load(File);
            values[key] = value;
            Store.Save(File, values);
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        const string File = "preferences.xml";

        public static string Get(string key, string defaultValue) => Store.Load(File).TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>As on Android, a null value removes the key.</summary>
        public static void Set(string key, string value)
        {
            var values = Store.Load(File);
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            Store.Save(File, values);
        }
    }

    public enum NetworkAccess { None = 1, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>Any interface that is up, loopback included, counts as Internet (the server may be on this machine).</summary>
        public static NetworkAccess NetworkAccess =>
            NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up || (i.NetworkInterfaceType == NetworkInterfaceType.Loopback && i.OperationalStatus != OperationalStatus.Down))
                ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android => new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum BrowserLaunchMode { External = 1 }

    public static class Browser
    {
        /// <summary>Stand-in record: the last address the app asked to open.</summary>
        public static Uri LastOpened { get; private set; }

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            LastOpened = uri;
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        /// <summary>The activity Essentials works for (set by Init).</summary>
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => CurrentActivity = activity;

        /// <summary>Stand-in record: the grant results of the last permission request.</summary>
        public static Android.Content.PM.Permission[] LastGrantResults { get; private set; }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) => LastGrantResults = grantResults;
    }
}
