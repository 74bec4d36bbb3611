/*
 * Displays one comment card and its reactions and replies. Setting the bindable Comment property
 * copies the comment's profile, nickname and title into named XAML elements, resets the reply
 * state, and calls Init to draw the reaction area. Init shows up to three reaction icons, the
 * user's own reaction label and the count. The public commands open the profile, more-options and
 * reply popups, and change reactions. A tap toggles a basic like and a long press opens a reaction
 * picker. Each change goes into the Comment model through AddLike and RemoveLike, is redrawn by
 * Init, and is then posted to the server on a thread-pool worker. Replies are fetched by offset
 * into the Replies collection, which replyList renders through ReplyTemplate, while IsBusy and
 * IsReplyBusy guard the action commands and the reply loading separately.
 */
using Brarito.Custom.Controls;
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.Client.ViewModels;
using Brarito.Pattern.User.Models;
using Brarito.Shared;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomComment : StackLayout
    {
        // BindableProperty: Comment
        public static readonly BindableProperty CommentProperty = BindableProperty.Create(
            nameof(Comment),
            typeof(Comment),
            typeof(CustomComment),
            null,
            BindingMode.OneTime,
            propertyChanged: CommentPropertyChanged);

        /// <summary>
        /// Items source of replyList, filled by RepliesCommand and LoadMoreReplyCommand. Entries
        /// are kept unique by CommentId, and the collection is cleared whenever a new Comment is
        /// bound so replies of the previous comment never stay on screen.
        /// </summary>
        public ObservableCollection<Comment> Replies { get; } = new ObservableCollection<Comment>();

        public Comment Comment
        {
            get
            {
                return (Comment)GetValue(CommentProperty);
            }
            set
            {
                SetValue(CommentProperty, value);
            }
        }

        /// <summary>
        /// Builds a new DataTemplate on each read; the constructor reads it once. Each item becomes
        /// a horizontal row with a reply icon and a CustomCommentReply whose Comment is bound to
        /// the item itself through the "." path.
        /// </summary>
        DataTemplate ReplyTemplate => new DataTemplate(() =>
        {
            var replyView = new CustomCommentReply
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            replyView.SetBinding(CustomCommentReply.CommentProperty, new Binding("."));

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new CustomIcon
                    {
                        // The icon is rotated 180 degrees and pushed down 30 units so it sits
                        // beside the reply body rather than at the row's top edge.
                        Source = "img_reply",
                        Rotation = 180,
                        Margin = new Thickness (0,30,0,0),
                        HeightRequest = 30,
                        WidthRequest = 30,
                        VerticalOptions = LayoutOptions.Start
                    },
                    replyView
                }
            };

            return stackLayout;
        });

        /// <summary>
        /// Runs after the new value has been stored, so customComment.Comment and comment refer to
        /// the same object here. The property is OneTime, so this normally runs once per binding
        /// context.
        /// </summary>
        private static void CommentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customComment = (CustomComment)bindable;
            var comment = (Comment)newValue;

            // When the new comment is absent, the card keeps whatever it showed before; nothing
            // below runs.
            if (comment.IsNull())
            {
                return;
            }

            customComment.profile.Avatar = comment.Avatar;
            customComment.profile.Border = comment.Border;
            customComment.nickname.Text = comment.Nickname;
            customComment.title.Text = comment.Title;
            // The title label is hidden entirely when the comment has no title, instead of showing
            // an empty line.
            customComment.title.IsVisible = !comment.Title.IsNull();
            customComment.self.IsVisible = comment.IsSelf;

            // Resets the reply section to its collapsed state: the list is emptied, the replies
            // and load-more flags are cleared, and the show-replies button is offered only when
            // the server reports at least one reply.
            customComment.Replies.Clear();
            customComment.Comment.IsShowReplies = false;
            customComment.Comment.IsMoreReply = false;
            customComment.Comment.Message = comment.Message;
            customComment.Comment.IsSpoiler = comment.IsSpoiler;
            customComment.Comment.IsShowRepliesButton = comment.ReplyCount > 0;
            // Draws the reaction icons, the user's own reaction and the like count from the
            // comment's current values.
            customComment.Init(comment);

        }

        /// <summary>
        /// Guards ProfileCommand, the like commands, MoreCommand and ReplyCommand through their
        /// canExecute. It is set at the start of each action and cleared on every exit path.
        /// </summary>
        private bool IsBusy { get; set; }
        /// <summary>
        /// Separate guard for the two reply-loading commands, so fetching replies does not block
        /// liking or replying.
        /// </summary>
        private bool IsReplyBusy { get; set; }

        public ICommand ProfileCommand { get; }
        public ICommand LikeCommand { get; }
        public ICommand LikeLongPressCommand { get; }
        public ICommand LikePopupCommand { get; }
        public ICommand MoreCommand { get; }
        public ICommand ReplyCommand { get; }
        public ICommand RepliesCommand { get; }
        public ICommand LoadMoreReplyCommand { get; }

        public CustomComment()
        {
            InitializeComponent();
            // The template must be set before the items source so that each reply added to Replies
            // is built with ReplyTemplate.
            BindableLayout.SetItemTemplate(replyList, ReplyTemplate);

            BindableLayout.SetItemsSource(replyList, Replies);


            ProfileCommand = new Command(
            execute: (sender) =>
                {
                    this.IsBusy = true;

                    // A missing avatar or border is sent to the popup as id 0.
                    NavigationManager.PopupNavigate(new ProfilePopup(Comment.PrimaryId, Comment.Avatar.IsNull() ? 0 : Comment.Avatar.Id, Comment.Border.IsNull() ? 0 : Comment.Border.Id, Comment.BackgroundId, Comment.Nickname, Comment.Title, Comment.About, Comment.IsListsHide));

                    this.IsBusy = false;
                },
            canExecute: (sender) =>
                !IsBusy
            );

            LikeCommand = new Command(
            execute: async (sender) =>
                {
                    this.IsBusy = true;

                    // The press animation is awaited before the login check, so it plays even when
                    // the user is not signed in.
                    await (sender as View).PlayLowerAnimation();

                    // Read once here and reused for the server request at the end. The check below
                    // reads the current user again.
                    Brarito.Pattern.User.Models.UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();


                    // Without a signed-in user, the reaction is not changed. A prompt popup is
                    // shown instead, and it calls AccountManager.UserAuth only when the user
                    // confirms it.
                    if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
                    {
                        var messagePopup = new MessagePopup("Brarito", $"Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");

                        messagePopup.DialogClosed += async delegate (bool isApply)
                        {
                            if (isApply)
                            {
                                await AccountManager.UserAuth(false);
                            }
                        };
                        NavigationManager.PopupNavigate(messagePopup);
                        this.IsBusy = false;
                        return;
                    }

                    // A tap toggles the reaction. With no reaction (LikeType -1), it adds a basic
                    // like of type 0. With any reaction, including one chosen by long press, it
                    // removes that reaction. Example: LikeCount "4" and LikeType -1 gives "5" and
                    // AddLike(0). LikeCount is a string, parsed with ToInt and formatted again
                    // with ToReadableNumber.
                    if (Comment.LikeType == -1)
                    {
                        Comment.LikeCount = (Comment.LikeCount.ToInt() + 1).ToString().ToReadableNumber();
                        // IsLikeEmpty drives the visibility of the count layout in Init; it
                        // becomes true once the count falls to zero or below.
                        Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;
                        AddLike(0);
                    }
                    else
                    {
                        Comment.LikeCount = (Comment.LikeCount.ToInt() - 1).ToString().ToReadableNumber();
                        Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;
                        RemoveLike();
                    }

                    // The screen is redrawn from the updated model before any network call, so the
                    // user sees the change at once.
                    Init(Comment);

                    if (userInfo.IsNull())
                    {
                        IsBusy = false;
                        return;
                    }

                    // The request body is the text "userId,commentId,likeType" passed through
                    // ToTransfer. It is built inside the work item, so it reads Comment when the
                    // item runs. After a removal LikeType is -1, so -1 is what the server gets for
                    // an unlike. The result of the request is not awaited by the command.
                    ThreadPool.QueueUserWorkItem(async a =>
                    {
                        await ServiceManager.PostRequest("LikeComment", $"{userInfo.UserId},{Comment.CommentId},{Comment.LikeType}".ToTransfer());
                    });

                    this.IsBusy = false;
                },
            canExecute: (sender) =>
                !IsBusy
            );

            LikeLongPressCommand = new Command(
            execute: async (sender) =>
                {
                    this.IsBusy = true;

                    // Same pattern as the tap: animation, then a login prompt if no user is signed
                    // in.
                    await (sender as View).PlayLowerAnimation();

                    if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
                    {
                        var messagePopup = new MessagePopup("Brarito", $"Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");

                        messagePopup.DialogClosed += async delegate (bool isApply)
                        {
                            if (isApply)
                            {
                                await AccountManager.UserAuth(false);
                            }
                        };
                        NavigationManager.PopupNavigate(messagePopup);
                        this.IsBusy = false;
                        return;
                    }

                    // The reaction change happens only when the picker raises LikeChanged with the
                    // chosen type. If the popup closes without a choice, the comment stays as it
                    // was.
                    var popup = new LikePopup();
                    popup.LikeChanged += (likeType) =>
                    {
                        Brarito.Pattern.User.Models.UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();

                        // An existing reaction is removed first, before LikeType is changed,
                        // because RemoveLike finds the slot by the current LikeType. Example:
                        // count 5 with type 1, choosing 3 gives 5→4→5. The slot for type 1 loses
                        // one and the slot for type 3 gains one, so the total is unchanged.
                        if (Comment.LikeType > -1)
                        {
                            Comment.LikeCount = (Comment.LikeCount.ToInt() - 1).ToString().ToReadableNumber();
                            Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;
                            RemoveLike();
                        }

                        Comment.LikeCount = (Comment.LikeCount.ToInt() + 1).ToString().ToReadableNumber();
                        Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;
                        AddLike(likeType);

                        Init(Comment);

                        if (userInfo.IsNull())
                        {
                            IsBusy = false;
                            return;
                        }

                        ThreadPool.QueueUserWorkItem(async a =>
                        {
                            await ServiceManager.PostRequest("LikeComment", $"{userInfo.UserId},{Comment.CommentId},{Comment.LikeType}".ToTransfer());
                        });
                    };

                    NavigationManager.PopupNavigate(popup);
                    // Cleared as soon as the picker is open, before the user picks, so the card's
                    // other commands are usable while the popup is shown.
                    this.IsBusy = false;
                },
            canExecute: (sender) =>
                !IsBusy
            );

            MoreCommand = new Command(
            execute: (sender) =>
                {
                    this.IsBusy = true;

                    // The card's parent is the CollectionView, or in the flow the CustomFlowComment
                    // inside it.
                    NavigationManager.PopupNavigate(new CommentMorePopup(this, base.Parent as CollectionView ?? (CollectionView)base.Parent.Parent, null, Comment));

                    this.IsBusy = false;
                },
            canExecute: (sender) =>
                !IsBusy
            );

            // Opens the reply composer after the same sign-in check. The composer receives this
            // card, replyList and the comment.
            ReplyCommand = new Command(
            execute: async (sender) =>
                {
                    this.IsBusy = true;

                    View view = sender as View;
                    // The tapped view's ClassId carries a nickname. When present, the composer
                    // text starts with "@nickname "; otherwise it starts empty.
                    string nickname = view.ClassId;

                    await view.PlayLowerAnimation();

                    if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
                    {
                        var messagePopup = new MessagePopup("Brarito", $"Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");

                        messagePopup.DialogClosed += async delegate (bool isApply)
                        {
                            if (isApply)
                            {
                                await AccountManager.UserAuth(false);
                            }
                        };
                        NavigationManager.PopupNavigate(messagePopup);
                        this.IsBusy = false;
                        return;
                    }

                    NavigationManager.PopupNavigate(new CommentPopup(CommentManager.State.Reply, this, null, replyList, Comment, nickname.IsNull() ? string.Empty : $"@{nickname} "));

                    this.IsBusy = false;
                },
            canExecute: (sender) =>
                !IsBusy
            );

            // Loads the first page of replies from offset 0. canExecute also requires the replies
            // to be hidden, so this command does the first load, and later pages go through
            // LoadMoreReplyCommand.
            RepliesCommand = new Command(
            execute: async (sender) =>
            {
                this.IsReplyBusy = true;

                await (sender as View).PlayLowerAnimation();

                // IsReplyLoading is set on the model here and cleared on both the success and
                // failure paths.
                Comment.IsReplyLoading = true;

                (var comments, int spoilerCount) = await CommentManager.GetReplies(Comment.CommentId, 0);
                // A null list together with a zero spoiler count is treated as a failed request.
                // An error popup is shown, the loading and busy flags are reset, and the replies
                // stay hidden so the user can try again.
                if (comments == null && spoilerCount == 0)
                {
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                    Comment.IsReplyLoading = false;
                    this.IsReplyBusy = false;

                    return;
                }

                comments.ForEach(t =>
                {
                    // Skips any reply already in the list by CommentId. This keeps a reply that is
                    // already in the list from appearing twice when the server returns it again.
                    if (Replies.ToList().Find(r => r.CommentId == t.CommentId).IsNull())
                    {
                        Replies.Add(t);
                    }
                });

                // The load-more option stays available while fewer replies are loaded than
                // ReplyCount reports. Example: ReplyCount 12 with 10 loaded gives true, and 12
                // loaded gives false.
                Comment.IsMoreReply = Replies.Count < Comment.ReplyCount;
                Comment.IsReplyLoading = false;

                // Set only after a successful load. This also disables RepliesCommand through its
                // canExecute.
                Comment.IsShowReplies = true;
                this.IsReplyBusy = false;
            },
            canExecute: (sender) =>
                !IsReplyBusy && !Comment.IsShowReplies
            );

            LoadMoreReplyCommand = new Command(
            execute: async (sender) =>
            {
                this.IsReplyBusy = true;

                await (sender as View).PlayLowerAnimation();

                // The load-more option is hidden during the request. On failure it stays hidden,
                // because only the success path sets it again.
                Comment.IsMoreReply = false;
                Comment.IsReplyLoading = true;

                (var comments, int spoilerCount) = await CommentManager.GetReplies(Comment.CommentId, Comment.ReplyCount > 1 && Replies.Count == 1 ? 0 : Replies.Count);
                if (comments == null && spoilerCount == 0)
                {
                    NavigationManager.PopupNavigate(new MessagePopup("Bağlantı hatası", "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.", false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                    Comment.IsReplyLoading = false;
                    this.IsReplyBusy = false;

                    return;
                }

                comments.ForEach(t =>
                {
                    if (Replies.ToList().Find(r => r.CommentId == t.CommentId).IsNull())
                    {
                        Replies.Add(t);
                    }
                });

                Comment.IsMoreReply = Replies.Count < Comment.ReplyCount;
                Comment.IsReplyLoading = false;
                this.IsReplyBusy = false;
            },
            canExecute: (sender) =>
                !IsReplyBusy
            );
        }

        /// <summary>
        /// Redraws the reaction area from the model. The first three switches map the types 0 to 6
        /// of Likes1, Likes2 and Likes3 to icons. A type outside 0 to 6 leaves that image's
        /// previous source.
        /// </summary>
        private void Init(Comment comment)
        {
            switch (comment.Likes1.LikeType)
            {
                case 0:
                    image1.Source = "img_like";
                    break;
                case 1:
                    image1.Source = "img_love";
                    break;
                case 2:
                    image1.Source = "img_hug";
                    break;
                case 3:
                    image1.Source = "img_smile";
                    break;
                case 4:
                    image1.Source = "img_shocked";
                    break;
                case 5:
                    image1.Source = "img_cry";
                    break;
                case 6:
                    image1.Source = "img_hate";
                    break;
            }

            switch (comment.Likes2.LikeType)
            {
                case 0:
                    image2.Source = "img_like";
                    break;
                case 1:
                    image2.Source = "img_love";
                    break;
                case 2:
                    image2.Source = "img_hug";
                    break;
                case 3:
                    image2.Source = "img_smile";
                    break;
                case 4:
                    image2.Source = "img_shocked";
                    break;
                case 5:
                    image2.Source = "img_cry";
                    break;
                case 6:
                    image2.Source = "img_hate";
                    break;
            }

            switch (comment.Likes3.LikeType)
            {
                case 0:
                    image3.Source = "img_like";
                    break;
                case 1:
                    image3.Source = "img_love";
                    break;
                case 2:
                    image3.Source = "img_hug";
                    break;
                case 3:
                    image3.Source = "img_smile";
                    break;
                case 4:
                    image3.Source = "img_shocked";
                    break;
                case 5:
                    image3.Source = "img_cry";
                    break;
                case 6:
                    image3.Source = "img_hate";
                    break;
            }

            // The user's own reaction: -1 shows the default label in the theme's primary text
            // colour, and 0 to 6 show the matching icon, label and colour in bold. The -1 case
            // does not touch likeImage's source; the image is hidden further down instead.
            switch (comment.LikeType)
            {
                case -1:
                    likeName.Text = "Beğen";
                    likeName.FontAttributes = FontAttributes.None;
                    likeName.TextColor = Application.Current.UserAppTheme == OSAppTheme.Light ? ThemeManager.GetResource<Color>("LightPrimaryTextAndIcon", ThemeManager.ResourceType.Colors) : ThemeManager.GetResource<Color>("DarkPrimaryTextAndIcon", ThemeManager.ResourceType.Colors);
                    break;
                case 0:
                    likeImage.Source = "img_like";
                    likeImage.IsVisible = true;
                    likeName.Text = "Beğen";
                    likeName.TextColor = Color.CornflowerBlue;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 1:
                    likeImage.Source = "img_love";
                    likeImage.IsVisible = true;
                    likeName.Text = "Muhteşem";
                    likeName.TextColor = Color.Crimson;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 2:
                    likeImage.Source = "img_hug";
                    likeImage.IsVisible = true;
                    likeName.Text = "Yanındayım";
                    likeName.TextColor = Color.Orange;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 3:
                    likeImage.Source = "img_smile";
                    likeImage.IsVisible = true;
                    likeName.Text = "Hahaha";
                    likeName.TextColor = Color.Orange;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 4:
                    likeImage.Source = "img_shocked";
                    likeImage.IsVisible = true;
                    likeName.Text = "İnanılmaz";
                    likeName.TextColor = Color.Orange;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 5:
                    likeImage.Source = "img_cry";
                    likeImage.IsVisible = true;
                    likeName.Text = "Üzgün";
                    likeName.TextColor = Color.Orange;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
                case 6:
                    likeImage.Source = "img_hate";
                    likeImage.IsVisible = true;
                    likeName.Text = "Kızgın";
                    likeName.TextColor = Color.OrangeRed;
                    likeName.FontAttributes = FontAttributes.Bold;
                    break;
            }

            // A slot is shown only while its count is above zero, so a slot emptied by RemoveLike
            // disappears on the next redraw.
            image1.IsVisible = comment.Likes1.Count > 0;
            image2.IsVisible = comment.Likes2.Count > 0;
            image3.IsVisible = comment.Likes3.Count > 0;

            // Overrides the visibility set in the switch, so likeImage shows exactly when the user
            // has a reaction.
            likeImage.IsVisible = comment.LikeType > -1;

            likeCount.Text = comment.LikeCount;
            likeCountLayout.IsVisible = !comment.IsLikeEmpty;
        }

        /// <summary>
        /// Records the user's reaction of likeType in the three displayed slots and sets LikeType.
        /// It fills the first empty slot among Likes1 to Likes3, but only when that type is not
        /// already in an earlier slot. Example: Likes1=(1,3) and Likes2 empty; adding type 0 gives
        /// Likes2=(0,1), and adding type 1 gives Likes1=(1,4).
        /// </summary>
        private void AddLike(int likeType)
        {
            if (Comment.Likes1.Count <= 0)
            {
                // An empty slot has a count of zero or less, so Count + 1 is used rather than a
                // fixed 1. Like values are replaced with new instances rather than changed in
                // place.
                Comment.Likes1 = new Like(likeType, Comment.Likes1.Count + 1);
                Comment.LikeType = likeType;
            }
            else if (Comment.Likes2.Count <= 0 && Comment.Likes1.LikeType != likeType)
            {
                Comment.Likes2 = new Like(likeType, Comment.Likes2.Count + 1);
                Comment.LikeType = likeType;
            }
            else if (Comment.Likes3.Count <= 0 && Comment.Likes1.LikeType != likeType && Comment.Likes2.LikeType != likeType)
            {
                Comment.Likes3 = new Like(likeType, Comment.Likes3.Count + 1);
                Comment.LikeType = likeType;
            }
            else
            {
                // When no empty slot fits, the first of Likes1 to Likes7 that already holds this
                // type gets one more. If none holds it, no count changes, but LikeType is still
                // set below.
                if (Comment.Likes1.LikeType == likeType)
                {
                    Comment.Likes1 = new Like(likeType, Comment.Likes1.Count + 1);
                }
                else if (Comment.Likes2.LikeType == likeType)
                {
                    Comment.Likes2 = new Like(likeType, Comment.Likes2.Count + 1);
                }
                else if (Comment.Likes3.LikeType == likeType)
                {
                    Comment.Likes3 = new Like(likeType, Comment.Likes3.Count + 1);
                }
                else if (Comment.Likes4.LikeType == likeType)
                {
                    Comment.Likes4 = new Like(likeType, Comment.Likes4.Count + 1);
                }
                else if (Comment.Likes5.LikeType == likeType)
                {
                    Comment.Likes5 = new Like(likeType, Comment.Likes5.Count + 1);
                }
                else if (Comment.Likes6.LikeType == likeType)
                {
                    Comment.Likes6 = new Like(likeType, Comment.Likes6.Count + 1);
                }
                else if (Comment.Likes7.LikeType == likeType)
                {
                    Comment.Likes7 = new Like(likeType, Comment.Likes7.Count + 1);
                }

                Comment.LikeType = likeType;
            }
        }

        /// <summary>
        /// Takes one away from the first slot among Likes1 to Likes7 whose type equals the user's
        /// current LikeType, then sets LikeType to -1. It must run before LikeType is changed.
        /// Example: Likes2=(3,1) with LikeType 3 gives Likes2=(3,0). That slot is then hidden by
        /// Init, and a later AddLike can reuse it because its count is zero.
        /// </summary>
        private void RemoveLike()
        {
            if (Comment.Likes1.LikeType == Comment.LikeType)
            {
                Comment.Likes1 = new Like(Comment.LikeType, Comment.Likes1.Count - 1);
            }
            else if (Comment.Likes2.LikeType == Comment.LikeType)
            {
                Comment.Likes2 = new Like(Comment.LikeType, Comment.Likes2.Count - 1);
            }
            else if (Comment.Likes3.LikeType == Comment.LikeType)
            {
                Comment.Likes3 = new Like(Comment.LikeType, Comment.Likes3.Count - 1);
            }
            else if (Comment.Likes4.LikeType == Comment.LikeType)
            {
                Comment.Likes4 = new Like(Comment.LikeType, Comment.Likes4.Count - 1);
            }
            else if (Comment.Likes5.LikeType == Comment.LikeType)
            {
                Comment.Likes5 = new Like(Comment.LikeType, Comment.Likes5.Count - 1);
            }
            else if (Comment.Likes6.LikeType == Comment.LikeType)
            {
                Comment.Likes6 = new Like(Comment.LikeType, Comment.Likes6.Count - 1);
            }
            else if (Comment.Likes7.LikeType == Comment.LikeType)
            {
                Comment.Likes7 = new Like(Comment.LikeType, Comment.Likes7.Count - 1);
            }

            // Reset even when no slot matched, so after this call the user always counts as having
            // no reaction.
            Comment.LikeType = -1;
        }
    }
}
