// Small working replacement of the app's server: the in-memory store, seeded from data/*.json.
using System.Globalization;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarito.Server
{
    public sealed class Store
    {
        public readonly object Sync = new object();

        public string MinimumAppVersion { get; set; }
        public int Version { get; set; }
        public string UpdateTime { get; set; }
        /// <summary>The catalogue lists by the names of the client's Global (images as server paths).</summary>
        public JObject Global { get; set; }
        public List<Episode> Contents { get; set; }
        public List<User> Users { get; set; }
        public List<CommentRecord> Comments { get; set; }
        public List<Reaction> Reactions { get; set; }
        public List<Report> Reports { get; } = new List<Report>();

        public static Store FromSeed()
        {
            var catalogue = JObject.Parse(Resource("catalogue.json"));
            var community = JObject.Parse(Resource("community.json"));
            var store = new Store
            {
                MinimumAppVersion = (string)catalogue["MinimumAppVersion"],
                Version = (int)catalogue["Version"],
                UpdateTime = (string)catalogue["UpdateTime"],
                Global = (JObject)catalogue["Global"],
                Contents = catalogue["Contents"].ToObject<List<Episode>>(),
                Comments = community["Comments"].ToObject<List<CommentRecord>>(),
                Reactions = community["Reactions"].ToObject<List<Reaction>>(),
                Users = new List<User>()
            };
            foreach (JObject seed in community["Users"])
            {
                foreach (var key in User.Blobs)
                    seed[key] = (seed[key] ?? new JArray()).ToString(Formatting.None);
                var user = seed.ToObject<User>();
                user.UserId = NewToken();
                user.About = Compress(user.About ?? string.Empty);
                user.UpdateTime = Now();
                store.Users.Add(user);
            }
            // Seed texts are plain; the store keeps them compressed as the client sends them.
            store.Comments.ForEach(c => c.Comment = Compress(c.Comment));
            return store;
        }

        static string Resource(string name)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        public static string NewToken() => RandomNumberGenerator.GetHexString(32, true);

        public static string Now() => DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        public IEnumerable<int> AnimeIds => Global["AnimeList"].Select(a => (int)a["Id"]);

        public bool HasMedia(string file) => Contents.Any(c => c.FileName == "/media/" + file);

        public User UserByToken(string token) => string.IsNullOrEmpty(token) ? null : Users.Find(u => u.UserId == token);

        /// <summary>As the client's Compress.Serialize: base64 of the GZip of the UTF-8 text.</summary>
        public static string Compress(string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(Encoding.UTF8.GetBytes(text));
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>The client's Compress.Deserialize; null when the value is not such a text.</summary>
        public static string Decompress(string value)
        {
            try
            {
                using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress);
                using var reader = new StreamReader(gzip, Encoding.UTF8);
                return reader.ReadToEnd();
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException)
            {
                return null;
            }
        }
    }

    public class Episode
    {
        public int Id { get; set; }
        public int MainId { get; set; }
        public string SeasonName { get; set; }
        public string EpisodeName { get; set; }
        public string ContentName { get; set; }
        public string FileName { get; set; }
        public int QueueSeason { get; set; }
        public int QueueEpisode { get; set; }
        public string UpdateTime { get; set; }
    }

    public class User
    {
        public static readonly string[] Blobs = { "Continues", "WatchEpisodes", "LastWatcheds", "ListsItems" };

        public int Id { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string About { get; set; }
        public int TitleId { get; set; }
        public int ImageId { get; set; }
        public int BorderId { get; set; }
        public int BackgroundId { get; set; }
        public int IsListsHide { get; set; }
        public string UpdateTime { get; set; }
        public string Continues { get; set; }
        public string WatchEpisodes { get; set; }
        public string LastWatcheds { get; set; }
        public string ListsItems { get; set; }
    }

    public class CommentRecord
    {
        public int CommentId { get; set; }
        public int MainId { get; set; }
        public int ContentId { get; set; }
        public int PrimaryId { get; set; }
        public int ReplyId { get; set; }
        public string Comment { get; set; }
        public int IsSpoiler { get; set; }
        public int IsEdited { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Reaction
    {
        public int CommentId { get; set; }
        public int UserId { get; set; }
        public int LikeType { get; set; }
    }

    public class Report
    {
        public int UserId { get; set; }
        public int MainId { get; set; }
        public int CommentId { get; set; }
        public string Description { get; set; }
        public DateTime Time { get; set; }
    }
}
