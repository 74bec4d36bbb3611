using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brarito.Device;
using Brarito.Server;
using Brarito.Shared;
using Xamarin.Essentials;
using Xunit;

namespace Brarito.Tests
{
    // Application, DependencyService and the platform services are process-wide.
    [CollectionDefinition("UI", DisableParallelization = true)]
    public class UiCollection { }

    /// <summary>
    /// The app started as a person starts it: the device program (stubs/Device) in its own process,
    /// driven through its standard input, with the server stand-in on a free loopback port (or,
    /// without one, an address where nothing listens).
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
        readonly StringBuilder output = new StringBuilder();
        Process device;

        public ServerApp Server { get; }
        public string DataDirectory { get; }
        public string Screen { get; private set; }
        public bool Terminated => device.HasExited;

        public AppRun(bool withServer = true, Action<AppRun> beforeStart = null)
        {
            Server = withServer ? ServerApp.Start() : null;
            DataDirectory = Directory.CreateTempSubdirectory("brarito-test-").FullName;
            SetPreference("ServerAddress", Server?.Address ?? ClosedAddress());
            beforeStart?.Invoke(this);
            Start();
        }

        public void SetPreference(string key, string value)
        {
            FileSystem.AppDataDirectory = DataDirectory;
            Preferences.Set(key, value);
        }

        public string GetPreference(string key)
        {
            FileSystem.AppDataDirectory = DataDirectory;
            return Preferences.Get(key, null);
        }

        /// <summary>Runs one device command and returns the screen it leaves.</summary>
        public string Do(string command)
        {
            int start;
            lock (output)
                start = output.Length;
            device.StandardInput.WriteLine(command);
            return Screen = Read(start);
        }

        /// <summary>The app is closed and started again on the same phone data.</summary>
        public string Restart()
        {
            Stop();
            return Start();
        }

        string Start()
        {
            var info = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), DataDirectory })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            lock (output)
                output.Clear();
            device = Process.Start(info);
            device.StandardInput.AutoFlush = true;
            new Thread(() => Pump(device.StandardOutput)) { IsBackground = true }.Start();
            new Thread(() => Pump(device.StandardError)) { IsBackground = true }.Start();
            return Screen = Read(0);
        }

        void Pump(StreamReader reader)
        {
            var buffer = new char[4096];
            int count;
            while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                lock (output)
                {
                    output.Append(buffer, 0, count);
                    Monitor.PulseAll(output);
                }
        }

        // Until the device shows its prompt again, or ends.
        string Read(int start)
        {
            var until = DateTime.UtcNow + Patience;
            lock (output)
            {
                while (true)
                {
                    var text = output.ToString(start, output.Length - start);
                    if (text.EndsWith("> "))
                        return text.Substring(0, text.Length - 2);
                    if (device.HasExited && device.WaitForExit(1000))
                        return output.ToString(start, output.Length - start);
                    if (DateTime.UtcNow > until)
                        throw new TimeoutException("the device did not answer:\n" + text);
                    Monitor.Wait(output, 200);
                }
            }
        }

        void Stop()
        {
            if (!device.HasExited)
            {
                device.StandardInput.WriteLine("quit");
                if (!device.WaitForExit(10000))
                    device.Kill(true);
            }
            device.Dispose();
        }

        // SQLite connections of the app stay open for the whole process, so every phone started in
        // this process keeps one data folder.
        static readonly string inProcessData = Directory.CreateTempSubdirectory("brarito-inprocess-").FullName;
        static bool inProcessStarted;

        /// <summary>
        /// A phone in this test process, for tests that look inside the app; the server address is
        /// the given one, or one where nothing listens.
        /// </summary>
        public static Phone StartInProcess(string serverAddress = null, Action beforeStart = null)
        {
            // A user another test signed in here holds another server's token.
            if (inProcessStarted)
                DatabaseManager.CurrentUser.DeleteAll();
            inProcessStarted = true;
            var phone = new Phone(inProcessData);
            FileSystem.AppDataDirectory = inProcessData;
            Preferences.Set("ServerAddress", serverAddress ?? ClosedAddress());
            beforeStart?.Invoke();
            phone.Start();
            return phone;
        }

        public static string ClosedAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        public void Dispose()
        {
            Stop();
            Server?.Dispose();
            Directory.Delete(DataDirectory, true);
        }
    }
}
