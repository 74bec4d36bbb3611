// Small working replacement of the app's server: the POST endpoints, answered from the store as the client parses them.
using System.Data;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarito.Server
{
    public sealed class Api
    {
        const int CommentPageSize = 10;
        const int ReplyPageSize = 5;

        readonly Store store;
        readonly string host;

        public Api(Store store, string host)
        {
            this.store = store;
            this.host = host;
        }

        /// <summary>The answer text for endpoint <paramref name="name"/>; null for an unknown name.</summary>
        public string Handle(string name, string parameters)
        {
            lock (store.Sync)
            {
                try
                {
                    switch (name)
                    {
                        case "Initialize": return Initialize(Split(parameters, 2));
                        case "ServerTime": return DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
                        case "Contents": return Contents(Int(parameters));
                        case "Login": return Login(Split(parameters, 2));
                        case "Userdata": return Userdata(Split(parameters, 2));
                        case "UpdateUserdata": return UpdateUserdata(Split(parameters, 3));
                        case "Comments": return Comments(Split(parameters, 4));
                        case "Replies": return Replies(Split(parameters, 3));
                        case "Flow": return Flow(Split(parameters, 4));
                        case "LikeComment": return LikeComment(Split(parameters, 3));
                        case "RemoveComment": return RemoveComment(Split(parameters, 2));
                        case "SendReport": return SendReport(Split(parameters, 4));
                        case "ProfileShow": return ProfileShow(Int(parameters));
                        case "SendComment": return SendComment(Split(parameters, 6));
                        default: return null;
                    }
                }
                catch (Exception e) when (e is BadRequest || e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return "Failed";
                }
            }
        }

        #region Catalogue

        string Initialize(string[] p)
        {
            if (AppVersion(p[0]) < AppVersion(store.MinimumAppVersion))
                return "Version";
            if (Int(p[1]) == store.Version)
                return "Nothing";
            return JsonConvert.SerializeObject(new { store.Version, store.UpdateTime, Global = WithHost(store.Global) });
        }

        string Contents(int mainId)
        {
            var episodes = store.Contents.Where(c => c.MainId == mainId).OrderBy(c => c.QueueSeason).ThenBy(c => c.QueueEpisode).ToList();
            return episodes.Count == 0 ? "Not Found" : WithHost(JArray.FromObject(episodes)).ToString(Formatting.None);
        }

        /// <summary>"1.0", "1.2.3" or "2" as a comparable version.</summary>
        static Version AppVersion(string text) =>
            Version.TryParse(text.Contains('.') ? text : text + ".0", out var version) ? version : throw new BadRequest();

        /// <summary>Catalogue paths ("/images/…", "/media/…") as full URLs on the host the request came to.</summary>
        JContainer WithHost(JContainer token)
        {
            var copy = (JContainer)token.DeepClone();
            foreach (var property in copy.Descendants().OfType<JProperty>().ToList())
                if (property.Value.Type == JTokenType.String && ((string)property.Value).StartsWith("/"))
                    property.Value = host + (string)property.Value;
            return copy;
        }

        #endregion

        #region Users

        string Login(string[] p)
        {
            var email = p[0].Trim();
            if (!email.Contains('@'))
                return "Failed";
            var user = store.Users.Find(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                var id = store.Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1;
                user = new User
                {
                    Id = id, UserId = Store.NewToken(), Email = email, Name = p[1], Nickname = $"Kullanıcı {id}",
                    About = Store.Compress(string.Empty), BorderId = 1, UpdateTime = Store.Now(),
                    Continues = "[]", WatchEpisodes = "[]", LastWatcheds = "[]", ListsItems = "[]"
                };
                store.Users.Add(user);
            }
            return JsonConvert.SerializeObject(UserTable(user, true));
        }

        string Userdata(string[] p)
        {
            var user = store.UserByToken(p[0]);
            if (user == null)
                return "Wrong";
            return user.UpdateTime == p[1] ? "Nothing" : JsonConvert.SerializeObject(UserTable(user, false));
        }

        string UpdateUserdata(string[] p)
        {
            var user = store.UserByToken(p[0]);
            if (user == null)
                return "Wrong";
            JObject changes;
            try { changes = JObject.Parse(p[2]); }
            catch (JsonReaderException) { return "Failed"; }
            // Applied to a copy, so a bad value leaves the stored user as it was.
            var stored = user;
            user = JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(stored));
            foreach (var change in changes.Properties())
            {
                var value = change.Value;
                switch (change.Name)
                {
                    case "Nickname": user.Nickname = (string)value; break;
                    case "About": user.About = Store.Decompress((string)value) == null ? throw new BadRequest() : (string)value; break;
                    case "TitleId": user.TitleId = (int)value; break;
                    case "ImageId": user.ImageId = (int)value; break;
                    case "BorderId": user.BorderId = (int)value; break;
                    case "BackgroundId": user.BackgroundId = (int)value; break;
                    case "IsListsHide": user.IsListsHide = value.Type == JTokenType.Boolean ? ((bool)value ? 1 : 0) : (int)value; break;
                    case "Continues": user.Continues = JsonList(value); break;
                    case "WatchEpisodes": user.WatchEpisodes = JsonList(value); break;
                    case "LastWatcheds": user.LastWatcheds = JsonList(value); break;
                    case "ListsItems": user.ListsItems = JsonList(value); break;
                }
            }
            user.UpdateTime = p[1];
            store.Users[store.Users.IndexOf(stored)] = user;
            return "Success";
        }

        /// <summary>A user list arrives as JSON text (double-encoded); it is kept as that text once it parses.</summary>
        static string JsonList(JToken value)
        {
            var text = value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
            try { return JArray.Parse(text).ToString(Formatting.None); }
            catch (JsonReaderException) { throw new BadRequest(); }
        }

        string ProfileShow(int primaryId)
        {
            var user = store.Users.Find(u => u.Id == primaryId);
            if (user == null)
                return "Not Found";
            return user.IsListsHide == 1 ? "[]" : user.ListsItems;
        }

        static DataTable UserTable(User user, bool withAccount)
        {
            var table = new DataTable("Userdata");
            var columns = new List<(string Name, object Value)>
            {
                ("Id", user.Id), ("Nickname", user.Nickname), ("About", user.About), ("TitleId", user.TitleId),
                ("ImageId", user.ImageId), ("BorderId", user.BorderId), ("BackgroundId", user.BackgroundId),
                ("IsListsHide", user.IsListsHide), ("UpdateTime", user.UpdateTime), ("Continues", user.Continues),
                ("WatchEpisodes", user.WatchEpisodes), ("LastWatcheds", user.LastWatcheds), ("ListsItems", user.ListsItems)
            };
            if (withAccount)
                columns.AddRange(new (string, object)[] { ("UserId", user.UserId), ("Email", user.Email) });
            foreach (var column in columns)
                table.Columns.Add(column.Name, column.Value.GetType());
            table.Rows.Add(columns.Select(c => c.Value).ToArray());
            return table;
        }

        #endregion

        #region Comments

        IEnumerable<CommentRecord> Live => store.Comments.Where(c => !c.IsDeleted);

        string Comments(string[] p)
        {
            int mainId = Int(p[0]), contentId = Int(p[1]), viewer = Int(p[2]), skip = Int(p[3]);
            var items = Live.Where(c => c.ReplyId == 0 && c.MainId == mainId && c.ContentId == contentId).OrderByDescending(c => c.CommentId);
            return Page(items, viewer, skip, CommentPageSize);
        }

        string Replies(string[] p)
        {
            int commentId = Int(p[0]), viewer = Int(p[1]), skip = Int(p[2]);
            var parent = Live.FirstOrDefault(c => c.CommentId == commentId);
            var items = Live.Where(c => parent != null && c.ReplyId == commentId).OrderBy(c => c.CommentId);
            return Page(items, viewer, skip, ReplyPageSize);
        }

        /// <summary>
        /// First page (skip ≤ 0): "&lt;DataSet&gt;,&lt;count&gt;" with Tables[0] = the first page of other users' items and
        /// Tables[1] = all of the viewer's own. The client keeps count − Tables[0].Count as the number of cards the
        /// list holds when complete, so count = all items + Tables[0].Count. Later pages: a DataTable of other users'
        /// items after the skip cards shown (own ones included).
        /// </summary>
        string Page(IEnumerable<CommentRecord> items, int viewer, int skip, int size)
        {
            var own = items.Where(c => viewer > 0 && c.PrimaryId == viewer).ToList();
            var others = items.Except(own).ToList();
            if (skip > 0)
                return JsonConvert.SerializeObject(CommentTable("Comments", others.Skip(Math.Max(0, skip - own.Count)).Take(size), viewer));
            var first = others.Take(size).ToList();
            var set = new DataSet();
            set.Tables.Add(CommentTable("Comments", first, viewer));
            set.Tables.Add(CommentTable("Own", own, viewer));
            return $"{JsonConvert.SerializeObject(set)},{others.Count + own.Count + first.Count}";
        }

        string Flow(string[] p)
        {
            int viewer = Int(p[1]), type = Int(p[2]), skip = Int(p[3]);
            var items = Live.Where(c => c.ReplyId == 0);
            if (type == 1)
            {
                var user = store.UserByToken(p[0]);
                var followed = user == null ? new List<int>() : JArray.Parse(user.ListsItems).Select(i => (int)i["MainId"]).ToList();
                items = items.Where(c => followed.Contains(c.MainId));
            }
            var page = items.OrderByDescending(c => c.CommentId).Skip(Math.Max(0, skip)).Take(CommentPageSize);
            return JsonConvert.SerializeObject(CommentTable("Flow", page, viewer));
        }

        string SendComment(string[] p)
        {
            var user = store.UserByToken(p[0]);
            if (user == null)
                return "Wrong";
            int mainId = Int(p[1]), contentId = Int(p[2]), parentId = Int(p[3]), isSpoiler = Int(p[4]);
            var text = Store.Decompress(p[5]);
            if (string.IsNullOrWhiteSpace(text) || isSpoiler < 0 || isSpoiler > 1)
                return "Failed";
            if (parentId > 0)
            {
                var parent = Live.FirstOrDefault(c => c.CommentId == parentId);
                // Replies are one level deep: answering a reply answers its comment.
                if (parent?.ReplyId > 0)
                    parent = Live.FirstOrDefault(c => c.CommentId == parent.ReplyId);
                if (parent == null)
                    return "Failed";
                parentId = parent.CommentId;
                mainId = parent.MainId;
                contentId = parent.ContentId;
            }
            else if (!store.AnimeIds.Contains(mainId) || (contentId != 0 && !store.Contents.Any(c => c.Id == contentId && c.MainId == mainId)))
                return "Failed";
            var comment = new CommentRecord
            {
                CommentId = store.Comments.Select(c => c.CommentId).DefaultIfEmpty(0).Max() + 1,
                MainId = mainId, ContentId = contentId, PrimaryId = user.Id, ReplyId = parentId, Comment = p[5], IsSpoiler = isSpoiler
            };
            store.Comments.Add(comment);
            return comment.CommentId.ToString(CultureInfo.InvariantCulture);
        }

        string LikeComment(string[] p)
        {
            var user = store.UserByToken(p[0]);
            if (user == null)
                return "Wrong";
            int commentId = Int(p[1]), likeType = Int(p[2]);
            if (!Live.Any(c => c.CommentId == commentId))
                return "Not Found";
            if (likeType < -1 || likeType > 6)
                return "Failed";
            store.Reactions.RemoveAll(r => r.CommentId == commentId && r.UserId == user.Id);
            if (likeType >= 0)
                store.Reactions.Add(new Reaction { CommentId = commentId, UserId = user.Id, LikeType = likeType });
            return "Success";
        }

        string RemoveComment(string[] p)
        {
            var user = store.UserByToken(p[0]);
            var comment = Live.FirstOrDefault(c => c.CommentId == Int(p[1]));
            if (comment == null)
                return "Not Found";
            if (user == null || comment.PrimaryId != user.Id)
                return "Failed";
            comment.IsDeleted = true;
            return "Success";
        }

        string SendReport(string[] p)
        {
            var user = store.UserByToken(p[0]);
            int mainId = Int(p[1]), commentId = Int(p[2]);
            var description = Store.Decompress(p[3]);
            if (user == null || description == null || !store.AnimeIds.Contains(mainId)
                || (commentId != 0 && !Live.Any(c => c.CommentId == commentId)))
                return "Failed";
            store.Reports.Add(new Report { UserId = user.Id, MainId = mainId, CommentId = commentId, Description = p[3], Time = DateTime.Now });
            return "Success";
        }

        static readonly string[] ReactionColumns = { "Likes", "Loves", "Hugs", "Smiles", "Shockeds", "Cries", "Hates" };

        /// <summary>Comment rows with the author's current profile, the seven reaction counts and the viewer's own reaction.</summary>
        DataTable CommentTable(string name, IEnumerable<CommentRecord> comments, int viewer)
        {
            var table = new DataTable(name);
            foreach (var column in new[] { "PrimaryId", "MainId", "ContentId", "CommentId", "ReplyId" })
                table.Columns.Add(column, typeof(int));
            table.Columns.Add("Nickname", typeof(string));
            table.Columns.Add("About", typeof(string));
            foreach (var column in new[] { "TitleId", "ImageId", "BorderId", "BackgroundId" })
                table.Columns.Add(column, typeof(int));
            table.Columns.Add("Comment", typeof(string));
            foreach (var column in ReactionColumns.Concat(new[] { "LikeType", "Replies", "IsListsHide", "IsEdited", "IsSpoiler" }))
                table.Columns.Add(column, typeof(int));
            foreach (var c in comments)
            {
                var author = store.Users.Find(u => u.Id == c.PrimaryId);
                var reactions = store.Reactions.Where(r => r.CommentId == c.CommentId).ToList();
                var row = new List<object>
                {
                    c.PrimaryId, c.MainId, c.ContentId, c.CommentId, c.ReplyId, author.Nickname, author.About,
                    author.TitleId, author.ImageId, author.BorderId, author.BackgroundId, c.Comment
                };
                row.AddRange(Enumerable.Range(0, 7).Select(kind => (object)reactions.Count(r => r.LikeType == kind)));
                row.Add(reactions.FirstOrDefault(r => r.UserId == viewer && viewer > 0)?.LikeType ?? -1);
                row.Add(Live.Count(r => r.ReplyId == c.CommentId));
                row.AddRange(new object[] { author.IsListsHide, c.IsEdited, c.IsSpoiler });
                table.Rows.Add(row.ToArray());
            }
            return table;
        }

        #endregion

        static string[] Split(string parameters, int count)
        {
            var parts = parameters.Split(',', count);
            return parts.Length == count ? parts : throw new BadRequest();
        }

        static int Int(string text) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : throw new BadRequest();

        sealed class BadRequest : Exception { }
    }
}
