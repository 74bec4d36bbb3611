using System.Windows.Input;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using MvvmHelpers;

using Brarito.Pattern.Client.Models;
using Brarito.Shared;
using Brarito.Pattern.Client.Popups;
using static Brarito.Shared.CommentManager;

namespace Brarito.Pattern.Client.ViewModels
{
    /// <summary>
    /// Keeps two separate comment lists, all users and followed users, and shows one depending on
    /// IsFollowed.
    /// </summary>
    public class FlowPageViewModel : BaseViewModel
    {
        bool isFollowed;
        public bool IsFollowed
        {
            get => isFollowed;
            set => SetProperty(ref isFollowed, value);
        }

        bool isRequestCompleted;
        public bool IsRequestCompleted
        {
            get => isRequestCompleted;
            set => SetProperty(ref isRequestCompleted, value);
        }

        int allMaxCount;
        public int AllMaxCount
        {
            get => allMaxCount;
            set => SetProperty(ref allMaxCount, value);
        }

        int followedMaxCount;
        public int FollowedMaxCount
        {
            get => followedMaxCount;
            set => SetProperty(ref followedMaxCount, value);
        }

        ObservableCollection<Flow> allComments;
        public ObservableCollection<Flow> AllComments
        {
            get => allComments;
            set => SetProperty(ref allComments, value);
        }

        ObservableCollection<Flow> followedComments;
        public ObservableCollection<Flow> FollowedComments
        {
            get => followedComments;
            set => SetProperty(ref followedComments, value);
        }

        public ICommand DataLoadedCommand { get; }
        public ICommand LoadRequestCommand { get; }

        public FlowPageViewModel()
        {
            LoadRequestCommand = new Command(async (sender) => 
            {
                // The offset is the size of the list currently shown, so paging one feed never
                // shifts the other. That list must already have been filled by Initialize, or
                // Count fails on null.
                var result = await GetComments(IsFollowed ? FlowType.Followed : FlowType.Normal,
                    IsFollowed ? FollowedComments.Count : AllComments.Count);

                // Unlike the comment page, any null or empty result counts as a failure here, so
                // an empty next page also shows the retry notice.
                if (ExtensionManager.IsNull(result))
                {
                    NavigationManager.PopupNavigate(new MessagePopup(
                        "Bağlantı hatası",
                        "Yorumlar yüklenemedi. Lütfen kısa süre sonra tekrar dene.",
                        false, true, true, "Tamam", "img_done", "Geç", "img_cancel"));

                    IsRequestCompleted = true;
                    return;
                }

                // IsFollowed is read again after the await, so switching feeds mid-request adds
                // the page to the newly chosen list.
                if (IsFollowed)
                {
                    result.ForEach((t) => FollowedComments.Add(t));
                }
                else
                {
                    result.ForEach((t) => AllComments.Add(t));
                }

                IsRequestCompleted = true;
            });

            // Initialize is fire-and-forget; the constructor returns before the first page
            // arrives.
            Initialize();
        }

        async void Initialize()
        {
            // The chosen feed is remembered between sessions; any stored value other than
            // "Followed" falls back to the everyone feed.
            IsFollowed = PreferenceManager.GetPreference("FlowType") == "Followed";
            var result = await GetComments(IsFollowed ? FlowType.Followed : FlowType.Normal, 0);

            if (ExtensionManager.IsNull(result))
            {
                MessagePopup popup = new MessagePopup(
                    "Bağlantı hatası",
                    "Internet bağlantısı kurulamadı. Lütfen kısa süre sonra tekrar dene.",
                    false, false, false, "Geri dön", "img_back", "Geç", "img_cancel");

                popup.DialogClosed += (isApply) => NavigationManager.PageNavigateBack();
                NavigationManager.PopupNavigate(popup);
                return;
            }

            // Only the chosen feed is loaded; the other collection stays null until something
            // fills it.
            if (IsFollowed)
            {
                FollowedComments = ExtensionManager.ToObservableCollection(result);
            }
            else
            {
                AllComments = ExtensionManager.ToObservableCollection(result);
            }
        }
    }
}
