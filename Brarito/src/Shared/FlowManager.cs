/*
 * Fetches pages of comments from the "Flow" and "Replies" service endpoints and turns the returned
 * tables into Comment objects. Both public methods send a comma-joined request that carries the
 * current user's id, or 0 when there is none. They read a first page as a JSON DataSet plus a
 * count, and later pages as a bare DataTable. PrepareComments resolves each row's title, avatar
 * and border from the client's stored lists and builds the reaction summary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.User.Models;
using Xamarin.Forms.Internals;

namespace Brarito.Shared
{
    public class FlowManager
    {
        public enum FlowType
        {
            All,
            Followed
        }

        /// <summary>
        /// Returns (null, 0) when the request yields nothing. For a skip of 0 or less, the response
        /// holds two comma-separated parts: the serialized DataSet and a count. The first table's
        /// rows come first in the list, followed by the second table's. The count is then reduced
        /// by the number of first-table rows, so a count of 50 with 20 rows returned gives 30.
        /// Later pages return a count of 0.
        /// </summary>
        public static async Task<(List<Comment>, int)> GetComments(FlowType type, int skip = 0)
        {
            var userInfo = DatabaseManager.CurrentUser.GetUserInfo();

            var results = await ServiceManager.PostRequest("Flow", $"{(userInfo.IsNull() ? 0 : userInfo.Id)},{type.ToInt()},{skip}".ToTransfer());
            if (results.IsNull()) return (null, 0);

            var items = (new List<Comment>(), 0);
            if (skip <= 0)
            {
                var commentString = results.StringArray(",", 0);
                var countString = results.StringArray(",", 1);

                var dataset = commentString.DeserializeWithJson<DataSet>();

                items = (new List<Comment>(), countString.ToInt());

                var comments = PrepareComments(dataset.Tables[0], userInfo);
                var replies = PrepareComments(dataset.Tables[1], userInfo);

                comments.ForEach(t => items.Item1.Add(t));
                replies.ForEach(t => items.Item1.Add(t));

                if (items.Item2 > 0 && comments.Count > 0) items.Item2 = items.Item2 - comments.Count;
            }
            else
            {
                var dt = results.DeserializeWithJson<DataTable>();

                items = (new List<Comment>(), 0);
                PrepareComments(dt, userInfo).ForEach(t => items.Item1.Add(t));
            }

            return items;
        }

        /// <summary>
        /// Follows the same steps as GetComments, but posts to "Replies" and places the comment id
        /// before the user id.
        /// </summary>
        public static async Task<(List<Comment>, int)> GetReplies(int commentId, int skip = 0)
        {
            var userInfo = DatabaseManager.CurrentUser.GetUserInfo();

            var results = await ServiceManager.PostRequest("Replies", $"{commentId},{(userInfo.IsNull() ? 0 : userInfo.Id)},{skip}".ToTransfer());
            if (results.IsNull()) return (null, 0);

            var items = (new List<Comment>(), 0);
            if (skip <= 0)
            {
                var commentString = results.StringArray(",", 0);
                var countString = results.StringArray(",", 1);

                var dataset = commentString.DeserializeWithJson<DataSet>();

                items = (new List<Comment>(), countString.ToInt());

                var comments = PrepareComments(dataset.Tables[0], userInfo);
                var replies = PrepareComments(dataset.Tables[1], userInfo);

                comments.ForEach(t => items.Item1.Add(t));
                replies.ForEach(t => items.Item1.Add(t));

                if (items.Item2 > 0 && comments.Count > 0) items.Item2 = items.Item2 - comments.Count;
            }
            else
            {
                var dt = results.DeserializeWithJson<DataTable>();

                items = (new List<Comment>(), 0);
                PrepareComments(dt, userInfo).ForEach(t => items.Item1.Add(t));
            }

            return items;
        }

        /// <summary>
        /// Builds one Comment per row. A lookup that finds no matching id gives a null avatar or
        /// border and an empty title name.
        /// </summary>
        private static List<Comment> PrepareComments(DataTable table, UserInfo userInfo)
        {
            var comments = new List<Comment>();

            var titles = DatabaseManager.CurrentClient.GetTitleList();
            var avatars = DatabaseManager.CurrentClient.GetAvatarList();
            var borders = DatabaseManager.CurrentClient.GetBorderList();

            table.GetRows().ForEach(t =>
            {
                var title = titles.Find(tt => tt.Id == t.FromRow("TitleId").ToInt());
                var avatar = avatars.Find(i => i.Id == t.FromRow("ImageId").ToInt());
                var border = borders.Find(b => b.Id == t.FromRow("BorderId").ToInt());

                var likes = t.FromRow("Likes").ToInt();
                var loves = t.FromRow("Loves").ToInt();
                var hugs = t.FromRow("Hugs").ToInt();
                var smiles = t.FromRow("Smiles").ToInt();
                var shockeds = t.FromRow("Shockeds").ToInt();
                var cries = t.FromRow("Cries").ToInt();
                var hates = t.FromRow("Hates").ToInt();
                // The sum of all seven reaction counts supplies both the readable total and the
                // flag that is set when the total is zero or less.
                var total = likes + loves + hugs + smiles + shockeds + cries + hates;

                var replies = t.FromRow("Replies").ToInt();

                // Indexes 0 to 6 tag each reaction type. Sorting by count in descending order
                // keeps ties in index order, so with Likes 3, Loves 5 and the rest 0 the first
                // slot is Loves, then Likes, then Hugs.
                var reactions = new List<Like> { new Like(0, t.FromRow("Likes").ToInt()), new Like(1, t.FromRow("Loves").ToInt()), new Like(2, t.FromRow("Hugs").ToInt()), new Like(3, t.FromRow("Smiles").ToInt()), new Like(4, t.FromRow("Shockeds").ToInt()), new Like(5, t.FromRow("Cries").ToInt()), new Like(6, t.FromRow("Hates").ToInt()) };
                reactions = reactions.OrderByDescending(l => l.Count).ToList();

                // The last flags mark whether the row's PrimaryId equals the current user's id,
                // with 0 used when no user is signed in.
                comments.Add(new Comment(t.FromRow("PrimaryId").ToInt(), t.FromRow("MainId").ToInt(), t.FromRow("ContentId").ToInt(), t.FromRow("CommentId").ToInt(), t.FromRow("ReplyId").ToInt(),
                    t.FromRow("Nickname"), t.FromRow("About"), title.IsNull() ? string.Empty : title.Name, avatar, border, t.FromRow("BackgroundId").ToInt(), Compress.Deserialize(t.FromRow("Comment")),
                    reactions[0], reactions[1], reactions[2], reactions[3], reactions[4], reactions[5], reactions[6], t.FromRow("LikeType").ToInt(), total.ToString().ToReadableNumber(),
                    replies, t.FromRow("IsListsHide").ToBoolFromInt(), total <= 0, t.FromRow("IsEdited").ToBoolFromInt(), t.FromRow("PrimaryId").ToInt() == (userInfo.IsNull() ? 0 : userInfo.Id), t.FromRow("IsSpoiler").ToBoolFromInt()));
            });

            return comments;
        }
    }
}
