// Small working replacement of the app's server: hosting (in-process for tests) and the HTTP routes.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Brarito.Server
{
    public sealed class ServerApp : IDisposable
    {
        public const string DefaultUrl = "http://localhost:5080";

        readonly WebApplication app;

        /// <summary>Server root with a trailing slash, as the client's ServerAddress preference wants it.</summary>
        public string Address { get; }
        public Store Store { get; }

        ServerApp(WebApplication app)
        {
            this.app = app;
            Store = app.Services.GetRequiredService<Store>();
            Address = app.Urls.First().TrimEnd('/') + "/";
        }

        /// <summary>Starts a server with a fresh store; the default URL picks a free loopback port.</summary>
        public static ServerApp Start(string url = "http://127.0.0.1:0")
        {
            var app = Build(Array.Empty<string>(), url);
            // Run off the caller's SynchronizationContext: a test's may be the app's main loop, blocked here.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            return new ServerApp(app);
        }

        public void Stop() => Task.Run(() => app.StopAsync()).GetAwaiter().GetResult();

        public void Dispose()
        {
            Stop();
            ((IDisposable)app).Dispose();
        }

        internal static WebApplication Build(string[] args, string url)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(Store.FromSeed());
            if (url != null)
                builder.WebHost.UseUrls(url);
            else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            var app = builder.Build();
            app.MapGet("/media/{file}", (string file, Store store) =>
                store.HasMedia(file) ? Results.File(Media.Wav(Media.EpisodeSeconds), "audio/wav") : Results.NotFound());
            app.MapGet("/images/{name}", (string name) =>
                name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? Results.File(Media.Png(), "image/png") : Results.NotFound());
            app.MapPost("/{name}", async (string name, HttpRequest request, Store store) =>
            {
                var body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
                Transfer transfer;
                try { transfer = JsonConvert.DeserializeObject<Transfer>(body); }
                catch (JsonException) { return Results.Text("Failed"); }
                var api = new Api(store, $"{request.Scheme}://{request.Host}");
                var answer = api.Handle(name, transfer?.Parameters ?? string.Empty);
                return answer == null ? Results.NotFound() : Results.Text(answer, "text/plain", Encoding.UTF8);
            });
            return app;
        }

        public class Transfer
        {
            public string Parameters { get; set; }
        }
    }
}
