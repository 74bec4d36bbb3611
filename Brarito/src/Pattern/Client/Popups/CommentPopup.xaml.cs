/*
 * Popup for writing a new comment or a reply. Send trims the text, rejects empty input and locks
 * the editor. It then posts the user id, the template's MainId and ContentId, the answered
 * comment's id (0 for a new comment), the spoiler flag and the serialized text to SendComment. The
 * reply decides what follows: an error popup with the editor unlocked again, a sign-out check, or
 * a local Comment built from the signed-in user. That Comment goes into the replies layout or to
 * the top of the comment list, and the popup closes.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Shared;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPopup
    {
        /// <summary>
        /// Chooses both the reply id that is sent and which list the new card goes into.
        /// </summary>
        CommentManager.State State { get; }

        /// <summary>
        /// Only one of Comments and Replies is touched per send, chosen by State.
        /// </summary>
        CollectionView Comments { get; }

        StackLayout Replies { get; }

        // New: the template holding MainId and ContentId; Reply: the comment answered.
        Comment Comment { get; }

        /// <summary>
        /// text pre-fills the editor and is empty by default.
        /// </summary>
        public CommentPopup(CommentManager.State state, StackLayout mainLayout, CollectionView comments, StackLayout replies, Comment comment, string text = "")
        {
            InitializeComponent();

            State = state;
            Comments = comments;
            Replies = replies;
            Comment = comment;
            editor.Text = text;
        }

        private void Cancel_ClickTapped(object Data)
        {
            NavigationManager.PopupNavigateBack(this);
        }

        private async void Send_ClickTapped(object Data)
        {
            // IsBusy stays set while the request runs, so further taps on Send are ignored until
            // it ends.
            if (IsBusy) return;

            // Whitespace-only input trims to nothing and is rejected before anything is locked or
            // sent.
            string text = ExtensionManager.ToTrimAll(editor.Text);
            if (ExtensionManager.IsNull(text))
            {
                NavigationManager.PopupNavigate(new MessagePopup("Uyarı", "Yorum boş olamaz."));
                return;
            }

            IsBusy = true;
            loading.IsLoading = true;
            // The editor and the button are disabled and dimmed during the request; the error
            // cases restore them at the end, while success and Wrong close the popup instead.
            editor.IsEnabled = send.IsEnabled = false;
            editor.Opacity = send.Opacity = 0.5d;

            var userInfo = DatabaseManager.CurrentUser.GetUserInfo();
            // For a reply, Comment is the parent and its CommentId is sent; for a new comment the
            // reply id is 0.
            int replyId = State == CommentManager.State.Reply ? Comment.CommentId : 0;
            // The fields are joined with commas in this fixed order; only the text goes through
            // Compress.Serialize, and then the whole string goes through ToTransfer.
            string result = await ServiceManager.PostRequest("SendComment", ExtensionManager.ToTransfer($"{userInfo.UserId},{Comment.MainId},{Comment.ContentId},{replyId},{(spoiler.IsChecked ? 1 : 0)},{Compress.Serialize(text)}"));

            switch (result)
            {
                // An empty reply is taken as a connection failure.
                case "":
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Sunucu bağlantısı kurulamadı! Lütfen kısa süre sonra tekrar dene."));
                    break;
                case "Failed":
                    NavigationManager.PopupNavigate(new MessagePopup("Hata", "Yorum gönderilemiyor. Lütfen kısa süre sonra tekrar dene."));
                    break;
                case "Wrong":
                    // The token is no longer valid: the user data check signs the user out and says why.
                    NavigationManager.PopupNavigateBack(this);
                    await UpdateManager.CheckUserdata();
                    return;
                // Any other reply is taken as the new comment's id, read through ToInt.
                default:
                    // The new card is filled from the signed-in user the way CommentManager fills a row.
                    Title title = DatabaseManager.CurrentClient.GetTitleList().Find(t => t.Id == userInfo.TitleId);
                    // If no title matches, the card shows an empty name; an unmatched avatar or
                    // border stays null, and CustomProfileImage then leaves that image empty.
                    Avatar avatar = DatabaseManager.CurrentClient.GetAvatarList().Find(a => a.Id == userInfo.ImageId);
                    Border border = DatabaseManager.CurrentClient.GetBorderList().Find(b => b.Id == userInfo.BorderId);
                    Comment comment = new Comment(userInfo.Id, Comment.MainId, Comment.ContentId, ExtensionManager.ToInt(result), replyId, userInfo.Nickname, userInfo.About, ExtensionManager.IsNull(title) ? string.Empty : title.Name, avatar, border, userInfo.BackgroundId, text, new Like(0, 0), new Like(1, 0), new Like(2, 0), new Like(3, 0), new Like(4, 0), new Like(5, 0), new Like(6, 0), -1, "0", 0, userInfo.IsListsHide, true, false, true, spoiler.IsChecked);

                    if (State == CommentManager.State.Reply)
                    {
                        // The items source of the replies layout must be an
                        // ObservableCollection<Comment>; adding to it shows the card at once.
                        var replies = BindableLayout.GetItemsSource(Replies) as ObservableCollection<Comment>;
                        replies.Add(comment);
                        // Example: with 3 replies on the server and 1 loaded, sending makes
                        // ReplyCount 4 and the loaded count 2, so IsMoreReply stays true.
                        Comment.ReplyCount++;
                        // Replies not loaded yet stay behind "Daha fazla yanıt".
                        Comment.IsMoreReply = replies.Count < Comment.ReplyCount;
                        // Replies.IsVisible is set too: deleting the last reply hides the list directly.
                        Comment.IsShowRepliesButton = Comment.IsShowReplies = Replies.IsVisible = true;
                    }
                    else
                    {
                        (Comments.ItemsSource as ObservableCollection<Comment>).Insert(0, comment);
                        // The list's known total grows with it, or paging would stop before the last page.
                        if (Comments.BindingContext is CommentPageViewModel page)
                            page.MaxCount++;
                        else if (Comments.BindingContext is PlayerPageViewModel player)
                            player.MaxCount++;
                    }

                    // Success returns here, so the controls are not unlocked on a popup that is
                    // already closing.
                    NavigationManager.PopupNavigateBack(this);
                    return;
            }

            // Reached only after the two error cases: the popup stays open with the text kept, so
            // the user can send again.
            editor.IsEnabled = send.IsEnabled = true;
            editor.Opacity = send.Opacity = 1d;
            loading.IsLoading = false;
            IsBusy = false;
        }
    }
}
