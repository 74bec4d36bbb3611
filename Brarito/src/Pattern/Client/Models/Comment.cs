/*
 * Holds one comment's data for display and binding: identifiers, author details, message, seven
 * Like slots, counts and visibility flags. Properties written through SetProperty raise change
 * notification via the MvvmHelpers base class, so a bound view updates when they change. The plain
 * auto-properties raise no notification, so later changes to them are not seen by a view already
 * bound. Setting ReplyCount also refreshes ReplyCountText, keeping the two in step.
 */
using Brarito.Shared;
using MvvmHelpers;
using SQLite;

namespace Brarito.Pattern.Client.Models
{
    public class Comment : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Every property keeps its default, so ReplyCountText stays null until ReplyCount is
        /// assigned.
        /// </summary>
        public Comment() { }

        /// <summary>
        /// Copies each argument into its property by position. The view-state flags IsExpanded,
        /// IsShowReplies, IsReplyLoading, IsShowRepliesButton and IsMoreReply are not parameters
        /// and start false.
        /// </summary>
        public Comment(int primaryId, int mainId, int contentId, int commentId, int replyId, string nickname, 
            string about, string title, Avatar avatar, Border border, int backgroundId, string message, Like likes1, Like likes2, Like likes3, 
            Like likes4, Like likes5, Like likes6, Like likes7, int likeType, string likeCount, int replyCount, 
            bool isListsHide, bool isLikeEmpty, bool isEdited, bool isSelf, bool isSpoiler)
        {
            PrimaryId = primaryId;
            MainId = mainId;
            ContentId = contentId;
            CommentId = commentId;
            ReplyId = replyId;
            Nickname = nickname;
            About = about;
            Title = title;
            Avatar = avatar;
            Border = border;
            BackgroundId = backgroundId;
            Message = message;
            Likes1 = likes1;
            Likes2 = likes2;
            Likes3 = likes3;
            Likes4 = likes4;
            Likes5 = likes5;
            Likes6 = likes6;
            Likes7 = likes7;
            LikeType = likeType;
            LikeCount = likeCount;
            // Assigned through the property setter rather than the field, so ReplyCountText is
            // filled here as well.
            ReplyCount = replyCount;
            IsListsHide = isListsHide;
            IsLikeEmpty = isLikeEmpty;
            IsEdited = isEdited;
            IsSelf = isSelf;
            IsSpoiler = isSpoiler;
        }
        
        public int PrimaryId { get; set; }
        public int MainId { get; set; }
        public int ContentId { get; set; }
        public int CommentId { get; set; }
        public int ReplyId { get; set; }
        public string Nickname { get; set; }
        public string About { get; set; }
        public string Title { get; set; }
        public Avatar Avatar { get; set; }
        public Border Border { get; set; }
        public int BackgroundId { get; set; }
        private string message;
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }
        private int replyCount;
        public int ReplyCount
        {
            get => replyCount;
            set
            {
                // The text is recomputed on every assignment, even when SetProperty finds the
                // value unchanged and raises no notification; assigning 0 to a fresh instance
                // still sets ReplyCountText from "0".
                SetProperty(ref replyCount, value);
                ReplyCountText = value.ToString().ToReadableNumber();
            }
        }
        private string replyCountText;
        /// <summary>
        /// Derived from ReplyCount; a direct assignment here holds only until ReplyCount is set
        /// again.
        /// </summary>
        public string ReplyCountText
        {
            get => replyCountText;
            set => SetProperty(ref replyCountText, value);
        }
        private bool isEdited;
        public bool IsEdited
        {
            get => isEdited;
            set => SetProperty(ref isEdited, value);
        }
        private bool isSpoiler;
        public bool IsSpoiler
        {
            get => isSpoiler;
            set => SetProperty(ref isSpoiler, value);
        }
        /// <summary>
        /// Not set by either constructor; this and the flags below hold view state and start false.
        /// </summary>
        private bool isExpanded;
        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }
        private bool isShowReplies;
        public bool IsShowReplies
        {
            get => isShowReplies;
            set => SetProperty(ref isShowReplies, value);
        }

        private bool isReplyLoading;
        public bool IsReplyLoading
        {
            get => isReplyLoading;
            set => SetProperty(ref isReplyLoading, value);
        }
        private bool isShowRepliesButton;
        public bool IsShowRepliesButton
        {
            get => isShowRepliesButton;
            set => SetProperty(ref isShowRepliesButton, value);
        }
        private bool isMoreReply;
        public bool IsMoreReply
        {
            get => isMoreReply;
            set => SetProperty(ref isMoreReply, value);
        }
        /// <summary>
        /// Seven separate slots rather than a collection. The constructor maps likes1 through
        /// likes7 to them in order, so argument order decides which slot gets which Like.
        /// </summary>
        public Like Likes1 { get; set; }
        public Like Likes2 { get; set; }
        public Like Likes3 { get; set; }
        public Like Likes4 { get; set; }
        public Like Likes5 { get; set; }
        public Like Likes6 { get; set; }
        public Like Likes7 { get; set; }
        /// <summary>
        /// These plain auto-properties raise no PropertyChanged when changed after construction;
        /// LikeCount is kept as a string, not a number.
        /// </summary>
        public int LikeType { get; set; }
        public string LikeCount { get; set; }
        public bool IsListsHide { get; set; }
        public bool IsLikeEmpty { get; set; }
        public bool IsSelf { get; set; }
    }
}
