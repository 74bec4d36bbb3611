/*
 * Offers the actions for one comment in a popup, showing either the own-comment or the
 * other-commentor layout depending on the comment's IsSelf flag. Profile closes this popup and
 * opens a profile popup built from the comment's fields. Delete asks for confirmation, posts the
 * user and comment ids to the server, and on success removes the comment from either the top-level
 * comment list or a reply list. Report needs a signed-in user and otherwise offers a login prompt.
 * IsBusy is shared by delete and report so that repeated taps cannot start a second flow while one
 * is pending.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using System;
using System.Linq;
using User = Brarito.Pattern.User.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Brarito.Custom.Views;

namespace Brarito.Pattern.Client.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CommentMorePopup : CustomPopup
    {
        StackLayout MainLayout { get; }

        /// <summary>
        /// Top-level comment list; its ItemsSource is treated as an untyped IList when a comment is
        /// deleted while Replies is null.
        /// </summary>
        CollectionView Comments { get; }

        /// <summary>
        /// Non-null when the comment is a reply: its bindable items source is cast to
        /// ObservableCollection&lt;Comment&gt; and its Parent to CustomComment.
        /// </summary>
        StackLayout Replies { get; }

        //This is the comment that is currently being displayed.
        Comment Comment { get; }

        public CommentMorePopup(StackLayout mainLayout, CollectionView comments, StackLayout replies, Comment comment) : base()
        {
            // Must run first, because it creates the named selfLayout and otherLayout elements
            // used below.
            InitializeComponent();

            MainLayout = mainLayout;
            Comments = comments;
            Replies = replies;
            Comment = comment;

            //This is the current commentor's comment.
            selfLayout.IsVisible = comment.IsSelf;

            //This is another commentor's comment.
            otherLayout.IsVisible = !comment.IsSelf;
        }

        //Clickable labels forward the tap to their buttons.
        void ProfileLabel_Tapped(object sender, System.EventArgs e) => profile.InvokeTapped();
        void ProfileOtherLabel_Tapped(object sender, System.EventArgs e) => profileOther.InvokeTapped();
        void DeleteLabel_Tapped(object sender, System.EventArgs e) => delete.InvokeTapped();
        void ReportLabel_Tapped(object sender, System.EventArgs e) => report.InvokeTapped();

        //Profile button clicked into the popup.
        void Profile_ClickTapped(object Data)
        {
            // This popup closes before the profile popup opens, so only the profile stays on
            // screen.
            NavigationManager.PopupNavigateBack(this);

            // A missing avatar or border is passed as id 0 instead of dereferencing null.
            NavigationManager.PopupNavigate(new ProfilePopup(Comment.PrimaryId, Comment.Avatar.IsNull() ? 0 : Comment.Avatar.Id, Comment.Border.IsNull() ? 0 : Comment.Border.Id, Comment.BackgroundId, Comment.Nickname, Comment.Title, Comment.About, Comment.IsListsHide));
        }

        //Delete button clicked into the popup for the current commentor.
        void Delete_ClickTapped(object Data)
        {
            // A tap that arrives while a confirmation or request is pending is ignored.
            if (IsBusy)
                return;

            IsBusy = true;
            MessagePopup popup = new MessagePopup("Silinsin mi ?", "Bu yorumu silmek istediğine emin misin ?", true, false, true, "Yorumu sil", "img_trash", "Geç", "img_cancel");
            popup.DialogClosed += async delegate (bool isApply)
            {
                if (isApply)
                {
                    LoadingPopup loading = new LoadingPopup();
                    NavigationManager.PopupNavigate(loading);

                    // Starts true, and every error branch below clears it.
                    bool isSuccess = true;

                    User::UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();
                    // The payload is the text "userId,commentId" passed through ToTransfer. An
                    // empty response is handled as a failed connection in the switch.
                    string output = await ServiceManager.PostRequest("RemoveComment", $"{userInfo.UserId},{Comment.CommentId}".ToTransfer());

                    switch (output)
                    {
                        case "":
                            isSuccess = false;
                            NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Sunucu bağlantısı kurulamadı! Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                            break;

                        case "Failed":
                            isSuccess = false;
                            NavigationManager.PopupNavigate(new MessagePopup("Hata", "Yorum silinemiyor. Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                            break;
                    }

                    // This check runs after the switch and matches "Not Found" with a
                    // case-insensitive comparison, so it needs no exact case of its own.
                    if (output.Search("Not Found", StringComparison.CurrentCultureIgnoreCase))
                    {
                        isSuccess = false;
                        NavigationManager.PopupNavigate(new MessagePopup("Hata", "Silmeye çalıştığın yorum kaldırılmış.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                    }

                    if (isSuccess)
                    {
                        // A null Replies means the deleted comment sits in the top-level list and
                        // not under a parent comment.
                        if (Replies.IsNull())
                        {
                            System.Collections.IList comments = (System.Collections.IList)Comments.ItemsSource;
                            // The match is looked up on a copy, and that same instance is then
                            // removed from the live collection so the list view updates. In the
                            // flow the item is the Flow holding the comment.
                            object comment = comments.Cast<object>().ToList().Find(t => (t as Comment)?.CommentId == Comment.CommentId || (t as Flow)?.Comment == Comment);
                          
                            comments.Remove(comment);
                        }
                        else
                        {
                            System.Collections.ObjectModel.ObservableCollection<Comment> replies = BindableLayout.GetItemsSource(Replies) as System.Collections.ObjectModel.ObservableCollection<Comment>;
                            Comment reply = replies.ToList().Find(t => t.CommentId == Comment.CommentId);

                            replies.Remove(reply);

                            // Once the last reply is removed, the reply area is hidden, so no
                            // empty container is left.
                            if (replies.Count <= 0)
                            {
                                Replies.IsVisible = false;
                            }

                            // The parent is the comment of the card holding the replies.
                            Comment comment = ((CustomComment)Replies.Parent).Comment;

                            // The guard stops the count from going below zero. For example, a
                            // count of 1 becomes 0, and that also hides the show-replies button.
                            if (comment.ReplyCount > 0)
                            {
                                comment.ReplyCount--;

                                if (comment.ReplyCount <= 0)
                                {
                                    comment.IsShowRepliesButton = false;
                                }
                            }
                        }

                        // The loading popup is dismissed first, then this popup closes, then the
                        // success message appears.
                        loading.Dispose();

                        NavigationManager.PopupNavigateBack(this);

                        NavigationManager.PopupNavigate(new MessagePopup("Yorum silindi", "Yorum başarı ile silindi.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));
                        // IsBusy is not reset here because this popup has already been closed.
                        return;
                    }
                    else
                    {
                        // Any error message was already pushed above, so removing the loading
                        // popup leaves that message visible.
                        loading.Dispose();
                    }
                }

                // Reached only on cancel or failure, which re-enables the actions while this popup
                // stays open.
                IsBusy = false;
            };

            // Nothing is deleted until the confirmation dialog closes and its handler runs.
            NavigationManager.PopupNavigate(popup);
        }

        //Report button clicked into the popup.
        void Report_ClickTapped(object Data)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // Null user info means nobody is signed in, so a login prompt is offered instead of
            // the report screen.
            if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
            {
                MessagePopup popup = new MessagePopup("Brarito", "Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");
                popup.DialogClosed += async delegate (bool isApply)
                {
                    if (isApply)
                    {
                        await AccountManager.UserAuth(false);
                    }
                };

                NavigationManager.PopupNavigate(popup);

                // The login prompt handles itself, so the busy flag is released right away and
                // this popup stays open.
                IsBusy = false;
                return;
            }

            IsBusy = false;

            NavigationManager.PopupNavigateBack(this);

            // The report is identified by the comment's MainId together with its CommentId.
            NavigationManager.PopupNavigate(new ReportPopup(Comment.MainId, Comment.CommentId));
        }
    }
}
