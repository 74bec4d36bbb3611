/*
 * Loads comments, replies and a feed from the remote service and turns the returned rows into
 * Comment and Flow objects. Each public method reads the current user from DatabaseManager, builds
 * a comma-joined argument string, sends it through ServiceManager.PostRequest and deserializes the
 * JSON reply. On the first page (skip ≤ 0) the reply is split into a data piece and a total count,
 * and the data holds two tables; later pages are a single table. PrepareComments is the shared row
 * mapper: it resolves title, avatar and border ids against cached lists and totals and sorts the
 * seven reaction counts. Compress supplies the Base64-over-zip encoding used for comment text.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Models.MainList;
using Brarito.Pattern.User.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Brarito.Shared
{
    public class CommentManager
    {
        #region Enums 

        /// <summary>
        /// Sent to the Flow request as its integer value, All as 0 and Followed as 1.
        /// </summary>
        public enum FlowType
        {
            All = 0,
            Followed = 1
        }

        public enum State
        {
            New = 0,
            Edit = 1,
            Reply = 2
        }
        #endregion Enums 

        #region Methods (4) 

        /// <summary>
        /// The request arguments are mainId, contentId, the user's Id (0 when there is no user) and
        /// skip. A reply that ExtensionManager.IsNull rejects yields (null, 0), not an empty list.
        /// </summary>
        public static async Task<(List<Comment>, int)> GetComments(int mainId, int contentId = 0, int skip = 0)
        {
            UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            string result = await ServiceManager.PostRequest("Comments", ExtensionManager.ToTransfer($"{mainId},{contentId},{(ExtensionManager.IsNull(userInfo) ? 0 :userInfo.Id )},{skip}"));

            if (ExtensionManager.IsNull(result))
            {
                return (null, 0);
            }

            (List<Comment>, int) comments = (new List<Comment>(), 0);

            // Any skip of zero or below, negatives included, is treated as the first page.
            if (skip <= 0)
            {
                // Pieces 0 and 1 of the reply, split on a comma by StringArray, hold the
                // serialized DataSet and the total count.
                var comment = ExtensionManager.StringArray(result, ",", 0, false);
                var commentCount = ExtensionManager.StringArray(result, ",", 1, false);
                DataSet set = ExtensionManager.DeserializeWithJson<DataSet>(comment);
                comments = (new List<Comment>(), ExtensionManager.ToInt(commentCount));
                List<Comment> mainComment = PrepareComments(set.Tables[0], userInfo);
                List<Comment> replies = PrepareComments(set.Tables[1], userInfo);
                // Top-level comments from table 0 come first in the list, followed by the replies
                // from table 1.
                mainComment.ForEach(t => { comments.Item1.Add(t); });
                replies.ForEach(t => { comments.Item1.Add(t); });

                // The count becomes the number of top-level comments still to load, e.g. a total
                // of 25 with 10 returned gives 15. Table-1 replies are not subtracted. When the
                // total is 0 or no top-level rows came back, the count is left unchanged.
                if (comments.Item2 > 0 && mainComment.Count > 0)
                {
                    comments.Item2 -= mainComment.Count;
                }
            }
            else
            {
                // Later pages arrive as one table and always report a remaining count of 0.
                DataTable comment = ExtensionManager.DeserializeWithJson<DataTable>(result);
                comments = (new List<Comment>(), 0);
                PrepareComments(comment, userInfo).ForEach(t => { comments.Item1.Add(t); });
            }

            return comments;
        }

        /// <summary>
        /// The feed request sends the user's UserId (empty without a user), their Id (0 without a
        /// user), the FlowType as an integer and skip. It returns null when the reply is rejected.
        /// </summary>
        public static async Task<List<Flow>> GetComments(FlowType type, int skip = 0)
        {
            UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            string result = await ServiceManager.PostRequest("Flow", ExtensionManager.ToTransfer($"{(ExtensionManager.IsNull(userInfo) ? string.Empty : userInfo.UserId)},{(ExtensionManager.IsNull(userInfo) ? 0 : userInfo.Id)},{ExtensionManager.ToInt(type)},{skip}"));

            if (ExtensionManager.IsNull(result))
            {
                return null;
            }

            DataTable comment = ExtensionManager.DeserializeWithJson<DataTable>(result);
            List<Flow> flow = new List<Flow>();
            // The anime list is read once before the loop. Rows whose MainId matches no cached
            // anime are dropped, so the feed can have fewer items than the reply has rows.
            List<Anime> animeList = DatabaseManager.CurrentClient.GetAnimeList();
            PrepareComments(comment, userInfo).ForEach(t =>
            {
                Anime anime = animeList.Find(a => a.Id == t.MainId);

                if (!ExtensionManager.IsNull(anime))
                {
                    flow.Add(new Flow(new LayoutCombine(anime.Id, t.ContentId, anime.Title, anime.Title, anime.Image, DataType.Null, 0), t));
                }
            });

            return flow;
        }

        /// <summary>
        /// Same shape as the comments overload, keyed by commentId. On the first page table 0 holds
        /// the main replies and table 1 holds further replies, and only table 0's row count is
        /// taken off the total.
        /// </summary>
        public static async Task<(List<Comment>, int)> GetReplies(int commentId, int skip = 0)
        {
            UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            string result = await ServiceManager.PostRequest("Replies", ExtensionManager.ToTransfer($"{commentId},{(ExtensionManager.IsNull(userInfo) ? 0 : userInfo.Id)},{skip}"));

            if (ExtensionManager.IsNull(result))
            {
                return (null, 0);
            }

            (List<Comment>, int) comments = (new List<Comment>(), 0);
            if (skip <= 0)
            {
                var reply = ExtensionManager.StringArray(result, ",", 0, false);
                var replyCount = ExtensionManager.StringArray(result, ",", 1, false);
                DataSet set = ExtensionManager.DeserializeWithJson<DataSet>(reply);
                comments = (new List<Comment>(), ExtensionManager.ToInt(replyCount));
                List<Comment> mainReplies = PrepareComments(set.Tables[0], userInfo);
                List<Comment> replies = PrepareComments(set.Tables[1], userInfo);
                mainReplies.ForEach(t => { comments.Item1.Add(t); });
                replies.ForEach(t => { comments.Item1.Add(t); });

                if (comments.Item2 > 0 && mainReplies.Count > 0)
                {
                    comments.Item2 -= mainReplies.Count;
                }
            }
            else
            {
                DataTable comment = ExtensionManager.DeserializeWithJson<DataTable>(result);
                comments = (new List<Comment>(), 0);
                PrepareComments(comment, userInfo).ForEach(t => { comments.Item1.Add(t); });
            }

            return comments;
        }

        /// <summary>
        /// The title, avatar and border lists are read once per call and then matched by id for
        /// each row. A missing title becomes an empty name, and the avatar and border are passed on
        /// as Find returns them.
        /// </summary>
        private static List<Comment> PrepareComments(DataTable table, UserInfo userInfo)
        {
            List<Comment> comments = new List<Comment>();
            List<Title> titles = DatabaseManager.CurrentClient.GetTitleList();
            List<Avatar> avatars = DatabaseManager.CurrentClient.GetAvatarList();
            List<Border> borders = DatabaseManager.CurrentClient.GetBorderList();
            ExtensionManager.GetRows(table).ForEach(t =>
            {
                Title title = titles.Find(tt => tt.Id == ExtensionManager.ToInt(ExtensionManager.FromRow(t, "TitleId")));
                Avatar avatar = avatars.Find(i => i.Id == ExtensionManager.ToInt(ExtensionManager.FromRow(t, "ImageId")));
                Border border = borders.Find(b => b.Id == ExtensionManager.ToInt(ExtensionManager.FromRow(t, "BorderId")));
                // The total is the sum of the seven reaction columns, e.g. Likes 3 and Loves 2
                // with the rest 0 gives 5. It feeds both the readable-number text and the flag for
                // having no reactions (total ≤ 0).
                int totalLikes = ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Likes")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Loves")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Hugs")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Smiles")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Shockeds")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Cries")) + ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Hates"));
                int totalReplies = ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Replies"));

                // Each Like pairs a fixed reaction index from 0 to 6 with its count, so the
                // reaction kind is still known after the list is reordered.
                List<Like> likes = new List<Like>()
                {
                    new Like(0, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Likes"))),
                    new Like(1, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Loves"))),
                    new Like(2, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Hugs"))),
                    new Like(3, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Smiles"))),
                    new Like(4, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Shockeds"))),
                    new Like(5, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Cries"))),
                    new Like(6, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "Hates")))
                };

                // Sorts the list so likes[0] is the most used reaction. OrderByDescending is
                // stable, so ties keep index order: Loves 2 and Hugs 2 stay as Loves then Hugs.
                likes = likes.OrderByDescending(l => l.Count).ToList();
                // The comment text is decoded with Compress.Deserialize. The ownership flag
                // compares the row's PrimaryId with the user's Id, using 0 when there is no user.
                comments.Add(new Comment(ExtensionManager.ToInt(ExtensionManager.FromRow(t, "PrimaryId")), ExtensionManager.ToInt(ExtensionManager.FromRow(t, "MainId")), ExtensionManager.ToInt(ExtensionManager.FromRow(t, "ContentId")), ExtensionManager.ToInt(ExtensionManager.FromRow(t, "CommentId")), ExtensionManager.ToInt(ExtensionManager.FromRow(t, "ReplyId")), ExtensionManager.FromRow(t, "Nickname"), ExtensionManager.FromRow(t, "About"), ExtensionManager.IsNull(title) ? string.Empty : title.Name, avatar, border, ExtensionManager.ToInt(ExtensionManager.FromRow(t, "BackgroundId")), Compress.Deserialize(ExtensionManager.FromRow(t, "Comment")), likes[0], likes[1], likes[2], likes[3], likes[4], likes[5], likes[6], ExtensionManager.ToInt(ExtensionManager.FromRow(t, "LikeType")), ExtensionManager.ToReadableNumber(totalLikes.ToString()), totalReplies, ExtensionManager.ToBoolFromInt(ExtensionManager.FromRow(t, "IsListsHide")), totalLikes <= 0, ExtensionManager.ToBoolFromInt(ExtensionManager.FromRow(t, "IsEdited")), (ExtensionManager.ToInt(ExtensionManager.FromRow(t, "PrimaryId")) == (ExtensionManager.IsNull(userInfo) ? 0 : userInfo.Id)), ExtensionManager.ToBoolFromInt(ExtensionManager.FromRow(t, "IsSpoiler"))));
            });

            return comments;
        }
        #endregion Methods 
    }

    /// <summary>
    /// Extension methods that pack text as UTF-8, then zip, then Base64, and reverse those steps. A
    /// null input gives an empty string in both directions.
    /// </summary>
    public static class Compress
    {
        #region Methods (2) 

        public static string Serialize(this string value)
        {
            if (value == null)
                return string.Empty;

            return Convert.ToBase64String(CompressionUtils.Zip(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Input that is not valid Base64 makes Convert.FromBase64String throw, and PrepareComments
        /// does not catch that exception.
        /// </summary>
        public static string Deserialize(this string value)
        {
            if (value == null)
                return string.Empty;

            return Encoding.UTF8.GetString(CompressionUtils.Unzip(Convert.FromBase64String(value)));
        }
        #endregion Methods 
    }
}
