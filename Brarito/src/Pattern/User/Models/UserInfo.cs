/*
 * Holds one user's profile as a SQLite row: identity strings, free text, four integer ids for
 * title, image, border and background, a flag for hiding lists, and an update stamp kept as text.
 */
using SQLite;

namespace Brarito.Pattern.User.Models
{
    public class UserInfo
    {
        /// <summary>
        /// The caller supplies this integer key, which is separate from the string UserId.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public string About { get; set; }
        public int TitleId { get; set; }
        public int ImageId { get; set; }
        public int BorderId { get; set; }
        public int BackgroundId { get; set; }
        public bool IsListsHide { get; set; }
        /// <summary>
        /// This is kept as a string, so sqlite-net does no date conversion and any ordering
        /// compares text.
        /// </summary>
        public string UpdateTime { get; set; }

        public UserInfo() { }

        public UserInfo(int id, string userId, string email, string nickName, string about, int titleId, int imageId, int borderId, int backgroundId, bool isListsHide, string updateTime)
        {
            Id = id;
            UserId = userId;
            Email = email;
            Nickname = nickName;
            About = about;
            TitleId = titleId;
            ImageId = imageId;
            BorderId = borderId;
            BackgroundId = backgroundId;
            IsListsHide = isListsHide;
            UpdateTime = updateTime;
        }
    }
}
