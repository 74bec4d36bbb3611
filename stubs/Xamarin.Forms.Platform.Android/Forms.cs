// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: installs a headless platform (main loop, platform services, device info).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool resourcesRegistered;

        public static Context Context { get; private set; }

        // Called once per activity; a new activity in the same process gets a fresh loop on the calling thread.
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            var loop = MainLoop.Install();
            Device.PlatformServices = new PlatformServices(loop);
            // The device info is fixed at a 1080x1920 pixel screen, 360x640 units at scale 3, on
            // every machine, where the platform reads the display's real metrics.
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            if (!resourcesRegistered)
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            resourcesRegistered = true;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // A 1080x1920 phone at density 3.
        sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class LoopTicker : Ticker
        {
            readonly MainLoop loop;
            int generation;

            public LoopTicker(MainLoop loop) => this.loop = loop;

            protected override void EnableTimer()
            {
                var mine = ++generation;
                loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (mine != generation)
                        return false;
                    SendSignals();
                    return mine == generation;
                });
            }

            protected override void DisableTimer() => generation++;
        }

        // The app's private storage, under the temp folder of this machine.
        sealed class Store : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Path.GetTempPath(), "xamarin-forms-store");

            static string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();
            readonly MainLoop loop;

            public PlatformServices(MainLoop loop) => this.loop = loop;

            public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

            /// <summary>
            /// Always Light here, where the platform follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

            public Ticker CreateTicker() => new LoopTicker(loop);

            public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies()
                .Append(typeof(Xaml.Extensions).Assembly).Distinct().ToArray();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using var md5 = MD5.Create();
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            // Android's sp sizes for the named sizes.
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 12,
                NamedSize.Large => 22,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                NamedSize.Caption => 12,
                _ => 14
            };

            // Android has no colours known by name to Xamarin.Forms beyond its own; unknown names give Default.
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();

            /// <summary>
            /// The uri goes as an intent extra named uri, not as the view intent's data as on the
            /// platform, and a request code of -1 makes Android start the activity without awaiting
            /// a result.
            /// </summary>
            public void OpenUriAction(Uri uri) => (Context as Android.App.Activity)?.StartActivityForResult(new Intent("android.intent.action.VIEW").PutExtra("uri", uri.ToString()), -1);

            public void QuitApplication() => (Context as Android.App.Activity)?.Finish();

            // A leaf view's natural size: a line of text at its font size, within the room given.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // The size is estimated, not measured as on the platform: one line at 0.55 of the
                // font size per character and 1.4 of it in height, within the constraints, so
                // "Hello" in a Label at 14 gives 38.5 by 19.6; only a Label's font size counts,
                // and Button and Entry use 14.
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
                var fontSize = (view as Label)?.FontSize ?? 14;
                var size = new Size(Math.Min(widthConstraint, text.Length * fontSize * 0.55), Math.Min(heightConstraint, fontSize * 1.4));
                return new SizeRequest(size);
            }
        }
    }
}
