/*
 * Shows one reply under a comment: it copies the bound Comment's author details and reaction state
 * into named XAML elements, and exposes commands to open the author's profile, react, and open a
 * popup of more actions. Setting Comment runs CommentPropertyChanged, which fills the child views
 * and calls Init to draw the three reaction-icon slots, the user's own reaction label and the
 * total count. The like commands change the bound Comment in place through AddLike and RemoveLike,
 * redraw it with Init, and then post the resulting reaction to the server on a thread-pool thread.
 * The can-execute predicate of every command reads the shared IsBusy flag.
 */
using Brarito.Pattern.Client.Models;
using Brarito.Pattern.Client.Popups;
using Brarito.Pattern.User.Models;
using Brarito.Shared;

using System;
using System.Threading;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Brarito.Custom.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomCommentReply : StackLayout
	{
		/// <summary>
		/// Its default binding mode is OneTime, and CommentPropertyChanged runs whenever the stored
		/// value changes.
		/// </summary>
		public static readonly BindableProperty CommentProperty = BindableProperty.Create("Comment", typeof(Comment), typeof(CustomCommentReply), null, BindingMode.OneTime, null, CommentPropertyChanged, null, null, null);

		private static void CommentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			CustomCommentReply customCommentReply = (CustomCommentReply)bindable;

			Comment comment = (Comment)newValue;

			// When comment.IsNull() holds, the child views keep whatever they showed before, and
			// Init is not reached.
			if (comment.IsNull())
			{
				return;
			}

			customCommentReply.profile.Avatar = comment.Avatar;
			customCommentReply.profile.Border = comment.Border;
			customCommentReply.nickname.Text = comment.Nickname;
			customCommentReply.title.Text = comment.Title;
			// The title label is shown only when the comment carries a title.
			customCommentReply.title.IsVisible = !comment.Title.IsNull();
			customCommentReply.self.IsVisible = comment.IsSelf;
			customCommentReply.Comment.Message = comment.Message;
			customCommentReply.Comment.IsSpoiler = comment.IsSpoiler;

			// Init runs last so the reaction slots and count are drawn from the same comment whose
			// author fields were just copied.
			customCommentReply.Init(comment);
		}

		/// <summary>
		/// Every command sets this flag while its body runs, and each can-execute predicate returns
		/// its negation.
		/// </summary>
		private bool IsBusy { get; set; }

		public Comment Comment { get => (Comment)GetValue(CommentProperty); set => SetValue(CommentProperty, value); }

		public ICommand ProfileCommand { get; }
		public ICommand LikeCommand { get; }
		public ICommand LikeLongPressCommand { get; }
		public ICommand LikePopupCommand { get; }
		public ICommand MoreCommand { get; }

		public CustomCommentReply()
		{
			InitializeComponent();

			ProfileCommand = new Command
			(
				(sender) =>
				{
					IsBusy = true;

					// A missing avatar or border is passed to the popup as id 0 instead of
					// dereferencing a null object.
					NavigationManager.PopupNavigate(new ProfilePopup(Comment.PrimaryId, Comment.Avatar.IsNull() ? 0 : Comment.Avatar.Id, Comment.Border.IsNull() ? 0 : Comment.Border.Id, Comment.BackgroundId, Comment.Nickname, Comment.Title, Comment.About, Comment.IsListsHide));

					IsBusy = false;
				},
				(sender) => !IsBusy
			);

			LikeCommand = new Command
			(
				async (sender) =>
				{
					IsBusy = true;

					// The press animation finishes before any sign-in check or change to the
					// reaction state.
					await (sender as View).PlayLowerAnimation();

					// With no stored user info, the tap records nothing; it only shows a
					// MessagePopup, and confirming that popup runs AccountManager.UserAuth.
					if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
					{
						MessagePopup messagePopup = new MessagePopup("Brarito", "Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");

						messagePopup.DialogClosed += async (isApply) =>
						{
							if (isApply)
							{
								await AccountManager.UserAuth();
							}
						};

						NavigationManager.PopupNavigate(messagePopup);

						IsBusy = false;

						return;
					}

					UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();

					// A tap toggles the reaction: LikeType -1 means the user has not reacted, so a
					// plain "like" (type 0) is added; any other value is removed. For example,
					// count "4" with LikeType -1 becomes "5", and AddLike(0) fills a slot.
					if (Comment.LikeType == -1)
					{
						Comment.LikeCount = (Comment.LikeCount.ToInt() + 1).ToString().ToReadableNumber();
						// IsLikeEmpty is recomputed from the new count, and Init hides the count
						// layout when it is true.
						Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;

						AddLike(0);
					}
					else
					{
						Comment.LikeCount = (Comment.LikeCount.ToInt() - 1).ToString().ToReadableNumber();
						Comment.IsLikeEmpty = Comment.LikeCount.ToInt() <= 0;

						RemoveLike();
					}

					// The Comment was changed in place, so the view is redrawn explicitly from it.
					Init(Comment);

					if (userInfo.IsNull())
					{
						IsBusy = false;

						return;
					}

					// The request is not awaited, so the command finishes without waiting for the
					// server. Its payload is the user id, comment id and the new LikeType (-1
					// after a removal), joined with commas and passed through ToTransfer.
					ThreadPool.QueueUserWorkItem(async (a) =>
					{
						await ServiceManager.PostRequest("LikeComment", $"{userInfo.UserId},{Comment.CommentId},{Comment.LikeType}".ToTransfer());
					});

					IsBusy = false;
				},
				(sender) => !IsBusy
			);

			LikeLongPressCommand = new Command
			(
				async (sender) =>
				{
					IsBusy = true;

					await (sender as View).PlayLowerAnimation();

					if (DatabaseManager.CurrentUser.GetUserInfo().IsNull())
					{
						MessagePopup messagePopup = new MessagePopup("Brarito", "Google ile giriş yapmak istiyor musun ?", true, false, true, "Giriş Yap", "img_login", "Sonra", "img_back");

						messagePopup.DialogClosed += async (isApply) =>
						{
							if (isApply)
							{
								await AccountManager.UserAuth();
							}
						};

						NavigationManager.PopupNavigate(messagePopup);

						IsBusy = false;

						return;
					}

					LikePopup likePopup = new LikePopup();

					// The user picks a specific reaction here. Any existing reaction is removed
					// first, so switching types leaves the total unchanged: count 5 with LikeType
					// 2, choosing 1, goes 5 to 4 to 5. RemoveLike decrements the type-2 slot, then
					// AddLike(1) fills or increments a slot for type 1.
					likePopup.LikeChanged += (likeType) =>
					{
						UserInfo userInfo = DatabaseManager.CurrentUser.GetUserInfo();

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

						ThreadPool.QueueUserWorkItem(async (a) =>
						{
							await ServiceManager.PostRequest("LikeComment", $"{userInfo.UserId},{Comment.CommentId},{Comment.LikeType}".ToTransfer());
						});
					};

					// IsBusy is cleared as soon as the popup opens; the LikeChanged handler runs
					// later, when a reaction is picked.
					NavigationManager.PopupNavigate(likePopup);

					IsBusy = false;
				},
				(sender) => !IsBusy
			);

			MoreCommand = new Command
			(
				(sender) =>
				{
					IsBusy = true;

					// The casts assume this view sits in a StackLayout inside another StackLayout,
					// with a CollectionView two levels above that (three in the flow, where the card
					// sits in a CustomFlowComment).
					StackLayout replyList = (StackLayout)((StackLayout)Parent).Parent;

					// The as-cast yields null instead of throwing when two levels up is not a
					// CollectionView, so the ?? falls back to one level higher, where the plain
					// cast throws if that is not a CollectionView either.
					CollectionView comments = replyList.Parent.Parent as CollectionView ?? (CollectionView)replyList.Parent.Parent.Parent;

					// The popup receives this view, the reply container and the enclosing
					// CollectionView along with the comment.
					NavigationManager.PopupNavigate(new CommentMorePopup(this, comments, replyList, Comment));

					IsBusy = false;
				},
				(sender) => !IsBusy
			);
		}

		/// <summary>
		/// Maps reaction types 0 to 6 to image names for the three summary slots. A type outside
		/// that range leaves that image's previous Source in place. A slot is shown only when its
		/// Count is above zero.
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
				default:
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
				default:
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
				default:
					break;
			}

			// Draws the user's own reaction. For -1, the label goes back to its default text,
			// weight and theme colour; likeImage keeps its old Source but is hidden by the
			// visibility line below.
			switch (comment.LikeType)
			{
				case -1:
					likeName.Text = "Beğen";
					likeName.FontAttributes = FontAttributes.None;
					// Any UserAppTheme other than Light, including Unspecified, takes the dark
					// resource.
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
				default:
					break;
			}

			image1.IsVisible = comment.Likes1.Count > 0;
			image2.IsVisible = comment.Likes2.Count > 0;
			image3.IsVisible = comment.Likes3.Count > 0;
			likeImage.IsVisible = comment.LikeType > -1;
			likeCount.Text = comment.LikeCount;

			likeCountLayout.IsVisible = !comment.IsLikeEmpty;
		}

		/// <summary>
		/// Fills the first empty summary slot (1 to 3), provided no earlier slot already holds the
		/// same type. Otherwise it increments the slot of matching type among slots 1 to 7.
		/// Example: Likes1 = (0,3) and Likes2 empty; likeType 1 makes Likes2 (1,1), while likeType
		/// 0 skips both empty-slot branches and makes Likes1 (0,4).
		/// </summary>
		private void AddLike(int likeType)
		{
			if (Comment.Likes1.Count <= 0)
			{
				// Each slot is replaced with a new Like rather than changed, and Count + 1 turns
				// an empty slot's 0 into 1.
				Comment.Likes1 = new Like(likeType, Comment.Likes1.Count + 1);

				Comment.LikeType = likeType;

				return;
			}

			if (Comment.Likes2.Count <= 0 && Comment.Likes1.LikeType != likeType)
			{
				Comment.Likes2 = new Like(likeType, Comment.Likes2.Count + 1);

				Comment.LikeType = likeType;

				return;
			}

			if (Comment.Likes3.Count <= 0 && Comment.Likes1.LikeType != likeType && Comment.Likes2.LikeType != likeType)
			{
				Comment.Likes3 = new Like(likeType, Comment.Likes3.Count + 1);

				Comment.LikeType = likeType;

				return;
			}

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

			// LikeType is set even when no slot matched the type, so the label shows the reaction
			// while no count changes.
			Comment.LikeType = likeType;
		}

		/// <summary>
		/// Decrements the first slot whose type equals the current LikeType, so it must run before
		/// LikeType changes, which is why both handlers call it before AddLike. A slot that drops
		/// to 0, such as (1,1) becoming (1,0), is hidden by Init.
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

			// The user is left with no reaction, which Init draws as the default label.
			Comment.LikeType = -1;
		}
	}
}
